// Stand-in for the magazine site the app calls under portal.example, blog.example and api.example: a WordPress
// REST API (wp-json/wp/v2) with its OAuth1 sign-in plugin (request token, authorize by password, register,
// Facebook, access token), its search and votes routes, uploads, and the JSON pages (/{slug}/?json=1).
// Start: dotnet run --project stubs/Site -- --urls http://127.0.0.1:5080
// The data come from seed.json and live in memory: every write is kept until the site stops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var db = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")),
    new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, IncludeFields = true });
var requestTokens = new Dictionary<string, Token>();
var accessTokens = new Dictionary<string, Token>();
var uploads = new Dictionary<int, (byte[] Data, string Type)>();
var blanks = new Dictionary<(int, int), byte[]>();
string[] profileFields = { "name", "first_name", "last_name", "description", "country", "language", "user_gender",
    "birth_day", "birth_month", "birth_year", "custom_pic", "follow_category" };

var app = WebApplication.CreateBuilder(args).Build();
var gate = new SemaphoreSlim(1);
app.Use(async (context, next) =>
{
    // One request at a time: the store is plain collections.
    await gate.WaitAsync();
    try { await next(); } finally { gate.Release(); }
});

// ---- OAuth1 ----
app.MapGet("/oauth1/request", () =>
{
    var token = NewKey();
    var secret = NewKey();
    requestTokens[token] = new Token { Secret = secret };
    return Query($"oauth_token={token}&oauth_token_secret={secret}&oauth_callback_confirmed=true");
});

app.MapGet("/braralor/authorize", (HttpRequest request, string username) =>
{
    var password = OAuthParams(request).GetValueOrDefault("x_auth_password");
    if (PendingToken(request) == null) return Error(401, "oauth1_invalid_token", "Invalid request token.");
    var user = db.Users.FirstOrDefault(u => string.Equals(u.Email, username, StringComparison.OrdinalIgnoreCase) && u.Password == password);
    return user == null ? Error(401, "invalid_login", "Email or password is incorrect.") : Grant(request, user, 200);
});

app.MapGet("/braralor/register", (HttpRequest request, string username, string email) =>
{
    var password = OAuthParams(request).GetValueOrDefault("x_auth_password");
    if (PendingToken(request) == null) return Error(401, "oauth1_invalid_token", "Invalid request token.");
    if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password)) return Error(400, "invalid_registration", "E-mail and password are required.");
    if (UserByEmail(email) != null) return Error(409, "existing_user_email", "Email address has been registered.");
    return Grant(request, NewUser(email, password, username), 201);
});

app.MapGet("/braralor/network/facebook/authorize", (HttpRequest request, string token) =>
{
    if (PendingToken(request) == null) return Error(401, "oauth1_invalid_token", "Invalid request token.");
    var account = db.Facebook.FirstOrDefault(f => f.Token == token);
    if (account == null) return Error(401, "facebook_invalid_token", "Facebook did not accept the token.");
    if (account.User != 0) return Grant(request, db.Users.First(u => u.Id == account.User), 200);
    if (UserByEmail(account.Email) != null) return Error(409, "existing_user_email", "An account already exists for this e-mail.");
    var user = NewUser(account.Email, null, account.Name);
    account.User = user.Id;
    return Grant(request, user, 201);
});

app.MapGet("/oauth1/access", (HttpRequest request) =>
{
    var oauth = OAuthParams(request);
    var verifier = oauth.GetValueOrDefault("oauth_verifier") ?? request.Query["oauth_verifier"].ToString();
    var pending = PendingToken(request);
    if (pending == null || pending.User == 0 || pending.Verifier != verifier) return Error(401, "oauth1_invalid_verifier", "Invalid token or verifier.");
    requestTokens.Remove(oauth["oauth_token"]);
    var token = NewKey();
    var secret = NewKey();
    accessTokens[token] = new Token { Secret = secret, User = pending.User };
    return Query($"oauth_token={token}&oauth_token_secret={secret}");
});

// ---- users ----
app.MapGet("/wp-json/wp/v2/users/me", (HttpRequest request, string context) =>
    Caller(request) is User me ? Results.Json(UserJson(me, context == "edit")) : NotSignedIn());

app.MapPost("/wp-json/wp/v2/users/me", async (HttpRequest request) =>
{
    if (Caller(request) is not User me) return NotSignedIn();
    if (!request.HasFormContentType) return await UpdateProfile(request, me);
    var password = (await request.ReadFormAsync())["password"].ToString();
    if (string.IsNullOrEmpty(password)) return Error(400, "rest_invalid_param", "Invalid parameter(s): password");
    me.Password = password;
    return Results.Json("Password changed");
});

// Returns any user to any caller, where WordPress shows a user to a caller who is not signed in
// only if that user has published posts.
app.MapGet("/wp-json/wp/v2/users/{id:int}", (int id) =>
    db.Users.FirstOrDefault(u => u.Id == id) is User user ? Results.Json(UserJson(user, false)) : Error(404, "rest_user_invalid_id", "Invalid user ID."));

app.MapPost("/wp-json/wp/v2/users/{id:int}", async (HttpRequest request, int id) =>
{
    if (Caller(request) is not User me) return NotSignedIn();
    return me.Id != id ? Error(403, "rest_cannot_edit", "Sorry, you are not allowed to edit this user.") : await UpdateProfile(request, me);
});

// ---- posts and search ----
app.MapGet("/wp-json/wp/v2/posts", (HttpContext http, string categories, string author, string exclude, int? page, int? per_page) =>
{
    IEnumerable<Post> posts = db.Posts;
    if (!string.IsNullOrEmpty(categories)) posts = posts.Where(p => p.Categories.Intersect(Ids(categories)).Any());
    if (!string.IsNullOrEmpty(author)) posts = posts.Where(p => Ids(author).Contains(p.Author));
    if (!string.IsNullOrEmpty(exclude)) posts = posts.Where(p => !Ids(exclude).Contains(p.Id));
    return Paged(http, posts.OrderByDescending(p => p.Date).ToList(), page ?? 1, per_page ?? 10, PostJson);
});

app.MapGet("/wp-json/wp/v2/posts/{id:int}", (int id) =>
    db.Posts.FirstOrDefault(p => p.Id == id) is Post post ? Results.Json(PostJson(post)) : Error(404, "rest_post_invalid_id", "Invalid post ID."));

app.MapGet("/wp-json/wp/v2/search/{word}/{page:int}", (HttpContext http, string word, int page) =>
{
    // The app sends the word form-encoded (a space as '+').
    var text = word.Replace('+', ' ');
    var found = db.Posts.Where(p => p.Title.Contains(text, StringComparison.OrdinalIgnoreCase)
        || Regex.Replace(p.Content, "<.*?>", " ").Contains(text, StringComparison.OrdinalIgnoreCase));
    return Paged(http, found.OrderByDescending(p => p.Date).ToList(), page, 10, PostJson);
});

// ---- votes ----
app.MapGet("/wp-json/wp/v2/votes", (HttpRequest request, int? post) =>
    Caller(request) is User me
        ? Results.Json(db.Votes.Where(v => v.User == me.Id && (post == null || v.Post == post)).Select(VoteJson))
        : NotSignedIn());

app.MapPost("/wp-json/wp/v2/votes", async (HttpRequest request) =>
{
    if (Caller(request) is not User me) return NotSignedIn();
    var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
    if (!int.TryParse(form["karma"], out var karma) || !int.TryParse(form["post"], out var postId) || db.Posts.All(p => p.Id != postId))
        return Error(400, "rest_invalid_param", "Invalid parameter(s): karma, post");
    var vote = db.Votes.FirstOrDefault(v => v.User == me.Id && v.Post == postId);
    var status = vote == null ? 201 : 200;
    if (vote == null) db.Votes.Add(vote = new Vote { Id = db.Votes.Select(v => v.Id).DefaultIfEmpty().Max() + 1, User = me.Id, Post = postId });
    vote.Karma = karma;
    return Results.Json(VoteJson(vote), statusCode: status);
});

app.MapDelete("/wp-json/wp/v2/votes/{id:long}", (HttpRequest request, long id) =>
{
    if (Caller(request) is not User me) return NotSignedIn();
    var vote = db.Votes.FirstOrDefault(v => v.Id == id && v.User == me.Id);
    if (vote == null) return Error(404, "rest_vote_invalid_id", "Invalid vote ID.");
    db.Votes.Remove(vote);
    return Results.Json(VoteJson(vote));
});

// ---- comments ----
app.MapGet("/wp-json/wp/v2/comments", (HttpContext http, int? post, int? page, int? per_page) =>
    Paged(http, db.Comments.Where(c => post == null || c.Post == post).OrderByDescending(c => c.Date).ToList(), page ?? 1, per_page ?? 10, CommentJson));

app.MapPost("/wp-json/wp/v2/comments", async (HttpRequest request) =>
{
    if (Caller(request) is not User me) return NotSignedIn();
    var body = await request.ReadFromJsonAsync<JsonElement>();
    var text = body.TryGetProperty("content", out var c) ? c.GetString() : null;
    var postId = body.TryGetProperty("post", out var p) ? p.GetInt32() : 0;
    var parent = body.TryGetProperty("parent", out var r) ? r.GetInt64() : 0;
    if (db.Posts.All(x => x.Id != postId)) return Error(400, "rest_comment_invalid_post_id", "Sorry, you are not allowed to create this comment without a post.");
    if (string.IsNullOrWhiteSpace(text)) return Error(400, "rest_comment_content_invalid", "Invalid comment content.");
    if (parent != 0 && !db.Comments.Any(x => x.Id == parent && x.Post == postId)) return Error(400, "rest_comment_invalid_parent", "Invalid parent comment.");
    // A comment whose text repeats an earlier one is accepted, where WordPress refuses duplicate
    // comments with a 409 comment_duplicate error.
    var comment = new Comment { Id = db.Comments.Select(x => x.Id).DefaultIfEmpty().Max() + 1, Post = postId, Parent = parent, Author = me.Id, Date = DateTime.Now, Content = text };
    db.Comments.Add(comment);
    return Results.Json(CommentJson(comment), statusCode: 201);
});

// ---- media ----
app.MapPost("/wp-json/wp/v2/media", async (HttpRequest request) =>
{
    if (Caller(request) is not User me) return NotSignedIn();
    var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files["file"] : null;
    if (file == null) return Error(400, "rest_upload_no_data", "No data supplied.");
    var data = new MemoryStream();
    await file.CopyToAsync(data);
    var id = uploads.Count + 1;
    uploads[id] = (data.ToArray(), file.ContentType ?? "application/octet-stream");
    var url = $"https://api.example/wp-content/uploads/{id}/{Regex.Replace(file.FileName, "[^A-Za-z0-9._-]", "-")}";
    // media_type is fixed to "image" whatever was uploaded, where WordPress gives "file" for
    // uploads that are not images.
    return Results.Json(new { id, author = me.Id, date = Iso(DateTime.Now), guid = new { rendered = url, raw = url }, source_url = url, media_type = "image", mime_type = uploads[id].Type }, statusCode: 201);
});

app.MapGet("/wp-content/uploads/{id:int}/{name}", (int id) =>
    uploads.TryGetValue(id, out var file) ? Results.Bytes(file.Data, file.Type) : Results.NotFound());

app.MapGet("/wp-content/uploads/blank-{w:int}x{h:int}.png", (int w, int h) =>
{
    if (!blanks.TryGetValue((w, h), out var png)) blanks[(w, h)] = png = Png.Blank(w, h);
    return Results.Bytes(png, "image/png");
});

// ---- pages ----
app.MapGet("/{slug}/", (string slug, string json) =>
{
    if (json != "1" || !db.Pages.TryGetValue(slug, out var page)) return Results.NotFound();
    return Results.Json(new
    {
        status = "ok",
        page = new
        {
            slug,
            title = page.Title,
            content = page.Content,
            thumbnail_images = new { full = new { url = page.Image } },
            custom_fields = new { app_content = new[] { page.Content }, donate_page_link = page.DonatePageLink == null ? null : new[] { page.DonatePageLink } }
        }
    });
});

// ---- the lost-password page of the log-in screen (the app shows it in a web view) ----
app.MapGet("/wp-login.php", (string action) => action != "lostpassword" ? Results.NotFound() : Results.Content(
    "<html><body><h1>Lost Password</h1><p>Please enter your username or email address. You will receive an email message with instructions on how to reset your password.</p>" +
    "<form method=\"post\" action=\"/wp-login.php?action=lostpassword\"><label>Username or Email Address <input name=\"user_login\"></label> <input type=\"submit\" value=\"Get New Password\"></form></body></html>",
    "text/html"));

app.Run();

// ---- helpers ----
static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();

static string Iso(DateTime date) => date.ToString("yyyy-MM-dd'T'HH:mm:ss");

static IEnumerable<int> Ids(string list) => list.Split(',').Select(x => int.TryParse(x, out var id) ? id : 0);

static IResult Query(string body, int status = 200) => Results.Text(body, "application/x-www-form-urlencoded", null, status);

static IResult Error(int status, string code, string message) => Results.Json(new { code, message, data = new { status } }, statusCode: status);

static IResult NotSignedIn() => Error(401, "rest_not_logged_in", "You are not currently logged in.");

static string Blank(int w, int h) => $"https://blog.example/wp-content/uploads/blank-{w}x{h}.png";

static string Slug(string text) => Regex.Replace(text.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');

// Only the key="value" pairs of the Authorization header are read, and the routes look up
// oauth_token alone. No consumer key, nonce, timestamp or oauth_signature is checked anywhere
// here, where the WordPress OAuth1 plugin verifies the signature of each signed request.
static Dictionary<string, string> OAuthParams(HttpRequest request) =>
    Regex.Matches(request.Headers.Authorization.ToString(), "(\\w+)=\"([^\"]*)\"")
        .GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First().Groups[2].Value));

// per_page is used as sent, with no upper bound, where WordPress refuses values above 100 with
// rest_invalid_param. With 25 items and per_page 10, the headers give 25 and 3, and page 4 is
// refused.
static IResult Paged<T>(HttpContext http, List<T> all, int page, int perPage, Func<T, object> json)
{
    // As WordPress: a page past the last one is refused.
    if (page > 1 && (page - 1) * perPage >= all.Count) return Error(400, "rest_post_invalid_page_number", "The page number requested is larger than the number of pages available.");
    http.Response.Headers["X-WP-Total"] = all.Count.ToString();
    http.Response.Headers["X-WP-TotalPages"] = ((all.Count + perPage - 1) / perPage).ToString();
    return Results.Json(all.Skip((page - 1) * perPage).Take(perPage).Select(json));
}

Token PendingToken(HttpRequest request) => requestTokens.GetValueOrDefault(OAuthParams(request).GetValueOrDefault("oauth_token") ?? "");

User Caller(HttpRequest request)
{
    var token = accessTokens.GetValueOrDefault(OAuthParams(request).GetValueOrDefault("oauth_token") ?? "");
    return token == null ? null : db.Users.FirstOrDefault(u => u.Id == token.User);
}

IResult Grant(HttpRequest request, User user, int status)
{
    var token = OAuthParams(request)["oauth_token"];
    var pending = requestTokens[token];
    pending.User = user.Id;
    pending.Verifier = NewKey();
    return Query($"oauth_token={token}&oauth_verifier={pending.Verifier}", status);
}

User UserByEmail(string email) => db.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

User NewUser(string email, string password, string name)
{
    var user = new User { Id = db.Users.Max(u => u.Id) + 1, Email = email, Password = password, Profile = new Dictionary<string, string> { ["name"] = name } };
    db.Users.Add(user);
    return user;
}

async System.Threading.Tasks.Task<IResult> UpdateProfile(HttpRequest request, User user)
{
    var body = await request.ReadFromJsonAsync<Dictionary<string, JsonElement>>();
    foreach (var field in profileFields.Where(body.ContainsKey))
    {
        user.Profile[field] = body[field].ValueKind == JsonValueKind.String ? body[field].GetString() : body[field].ToString();
    }
    return Results.Json(UserJson(user, true));
}

Dictionary<string, object> UserJson(User user, bool edit)
{
    var json = profileFields.ToDictionary(f => f, f => (object)user.Profile.GetValueOrDefault(f, ""));
    var slug = Slug(user.Email.Split('@')[0]);
    json["id"] = user.Id;
    json["slug"] = slug;
    json["link"] = $"https://blog.example/author/{slug}/";
    json["avatar_urls"] = Avatars();
    if (edit) json["user_email"] = user.Email;
    return json;
}

// Avatar URLs point at blank PNGs of 24, 48 and 96 pixels, where WordPress gives Gravatar links.
static Dictionary<string, string> Avatars() => new[] { 24, 48, 96 }.ToDictionary(s => s.ToString(), s => Blank(s, s));

string NameOf(int userId) => db.Users.FirstOrDefault(u => u.Id == userId)?.Profile.GetValueOrDefault("name") ?? "";

object PostJson(Post post)
{
    var image = post.Image ?? Blank(600, 400);
    var text = Regex.Replace(post.Content, "<.*?>", " ").Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var link = $"https://blog.example/{Slug(post.Title)}/";
    // date_gmt, modified and modified_gmt all repeat the post's own date, where WordPress gives
    // the GMT time and the last-change time. The excerpt keeps the first 30 words of the
    // tag-stripped content, where WordPress's default keeps 55.
    return new
    {
        id = post.Id,
        date = Iso(post.Date),
        date_gmt = Iso(post.Date),
        modified = Iso(post.Date),
        modified_gmt = Iso(post.Date),
        slug = Slug(post.Title),
        status = "publish",
        type = "post",
        link,
        guid = new { rendered = $"https://blog.example/?p={post.Id}" },
        title = new { rendered = post.Title },
        content = new { rendered = post.Content },
        excerpt = new { rendered = "<p>" + string.Join(' ', text.Take(30)) + (text.Length > 30 ? " [&hellip;]" : "") + "</p>" },
        author = post.Author,
        author_name = NameOf(post.Author),
        comment_status = "open",
        format = "standard",
        categories = post.Categories,
        category_list = post.Categories.Select(id => db.Categories.First(c => c.Id == id))
            .Select(c => new { term_id = c.Id, name = c.Name, slug = Slug(c.Name), parent = c.Parent, taxonomy = "category" }),
        app_content = post.AppContent.ValueKind switch
        {
            JsonValueKind.String => post.AppContent.GetString(),
            JsonValueKind.Object => post.AppContent.GetRawText(),
            _ => ""
        },
        featured_image = new { thumbnail = image, medium = image, large = image, full = image },
        votes = new
        {
            success = true,
            stats = new[] { -1, 1 }.Select(k => new { value = k, count = db.Votes.Count(v => v.Post == post.Id && v.Karma == k) })
        }
    };
}

object VoteJson(Vote vote) => new { id = vote.Id, post = vote.Post, karma = vote.Karma, author = vote.User };

object CommentJson(Comment comment)
{
    var author = db.Users.FirstOrDefault(u => u.Id == comment.Author);
    var post = db.Posts.First(p => p.Id == comment.Post);
    // The comment text is HTML-encoded into one paragraph, so any tags show as text, where
    // WordPress keeps allowed tags and splits the text into paragraphs.
    return new
    {
        id = comment.Id,
        post = comment.Post,
        parent = comment.Parent,
        author = comment.Author,
        author_name = NameOf(comment.Author),
        author_url = "",
        date = Iso(comment.Date),
        date_gmt = Iso(comment.Date),
        content = new { rendered = "<p>" + WebUtility.HtmlEncode(comment.Content) + "</p>" },
        link = $"https://blog.example/{Slug(post.Title)}/#comment-{comment.Id}",
        status = "approved",
        type = "comment",
        author_avatar_urls = Avatars(),
        custom_pic = author?.Profile.GetValueOrDefault("custom_pic") ?? ""
    };
}
