/*
 * Keeps user profiles in step between the site's WordPress REST API and the local UserTable store,
 * and also handles likes, the profile picture upload and password changes. Most profile calls
 * build an Authorization header with ServiceHelpers.GetOauthHeader, read back an Author JSON
 * object, and map it into a UserTable row, which is then saved through UserTable.Manager. The
 * signed-in user's id, avatar, name, email and birth date are also written to CrossSecureStorage,
 * and GetCurrentUserLocally and the offline fallback of GetCurrentUser read that user_id back. The
 * followed categories go to App.Current.CategoryIdFollowed and to OneSignal tags. The follow and
 * unfollow methods first call GetCurrentUser(true), so they need a signed-in user and a reachable
 * server. Profile methods report failure by throwing a new Exception that carries only the
 * message, while the vote and password methods return null instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using GARBEVEL.Library.Net;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Tables;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.SecureStorage;
using Com.OneSignal;
using ModernHttpClient;

namespace TelleRo.Services
{
	/// <summary>
	/// Holds no fields: every call reads and writes shared state only through UserTable.Manager,
	/// NewsTable.Manager, CrossSecureStorage, App.Current and OneSignal, so separate instances
	/// behave the same.
	/// </summary>
	public class UserService
	{
        /// <summary>
        /// Reads a user only from the local table and never touches the network; any exception from
        /// the lookup becomes a null result, the same as when no row has that id.
        /// </summary>
        public async Task<UserTable> GetUser(int id)
        {
            // The one-millisecond delay gives the method a real await, so the lookup after it runs
            // as a continuation rather than synchronously inside the caller.
            await Task.Delay(1);
            try
            {
                return UserTable.Manager.Find(x => x.UserId == id);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches a public profile by id with no Authorization header, then inserts or updates the
        /// local row for it. Any failure, including a non-success status, surfaces as a plain
        /// Exception with the original message.
        /// </summary>
        public async Task<UserTable> GetRemoteUser(int id)
        {
            // The local row is looked up by the requested id before the request is made, so the
            // insert-or-update choice below depends on the id the caller passed, not on the id the
            // server returns.
            UserTable localResult = UserTable.Manager.Find(x => x.UserId == id);
            var url = "https://api.example/wp-json/wp/v2/users/" + id.ToString();
            var http = new HttpClientWrapper();

            try
            {
                // With ConfigureAwait(false), the parsing and the database save after this await
                // may run off the caller's synchronization context.
                var response = await http.GetAsync(url).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var parsedResponse = JsonConvert.DeserializeObject<Author>(content);

                    // The avatar comes from CustomPic first and falls back to the 96-pixel
                    // AvatarUrls entry. If both are blank, image keeps the blank CustomPic value,
                    // which is then stored on the row.
                    var image = parsedResponse.CustomPic;
                    if (string.IsNullOrWhiteSpace(image))
                    {
                        if (!string.IsNullOrWhiteSpace(parsedResponse.AvatarUrls.The96))
                        {
                            image = parsedResponse.AvatarUrls.The96;
                        }
                    }

                    // A birth date is built only when day, month and year are all non-blank. For
                    // example, "07", "03" and "1990" join to "07-03-1990" and parse as 7 March
                    // 1990. A one-digit day such as "7" does not match "dd", so ParseExact throws
                    // and the whole call fails.
                    DateTime? birthDate = null;
                    if (!string.IsNullOrWhiteSpace(parsedResponse.BirthDay) && !string.IsNullOrWhiteSpace(parsedResponse.BirthMonth) && !string.IsNullOrWhiteSpace(parsedResponse.BirthYear))
                    {
                        birthDate = DateTime.ParseExact(parsedResponse.BirthDay + "-" + parsedResponse.BirthMonth + "-" + parsedResponse.BirthYear, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                    }

                    var displayName = parsedResponse.Name;

                    // The first and last names replace the login name when either is present. With
                    // FirstName "Ana" and a null LastName, the result is "Ana " with a trailing
                    // space, because a null concatenates as an empty string.
                    if (!string.IsNullOrWhiteSpace(parsedResponse.FirstName) || !string.IsNullOrWhiteSpace(parsedResponse.LastName))
                    {
                        displayName = parsedResponse.FirstName + " " + parsedResponse.LastName;
                    }

                    if (localResult == null)
                    {
                        var userTable = new UserTable
                        {
                            Avatar = image,
                            Link = parsedResponse.Link,
                            Name = displayName,
                            UserId = parsedResponse.Id.Value,
                            Description = parsedResponse.Description,
                            FollowCategory = parsedResponse.FollowCategory,
                            Country = parsedResponse.Country,
                            Gender = parsedResponse.Gender
                        };

                        // BirthDate is assigned only when one was parsed, so a response with blank
                        // birth fields never clears a date already held on an existing row.
                        if (birthDate.HasValue)
                        {
                            userTable.BirthDate = birthDate;
                        }
                        // Save to DB
                        UserTable.Manager.Save(userTable);
                        return userTable;
                    }
                    else
                    {
                        localResult.Avatar = image;
                        localResult.Link = parsedResponse.Link;
                        localResult.Name = displayName;
                        // UserId is overwritten with the server's id. Id is nullable, and .Value
                        // throws if the response omitted it; that exception ends up in the catch
                        // below.
                        localResult.UserId = parsedResponse.Id.Value;
                        localResult.Description = parsedResponse.Description;
                        localResult.FollowCategory = parsedResponse.FollowCategory;
                        localResult.Country = parsedResponse.Country;
                        localResult.Gender = parsedResponse.Gender;

                        if (birthDate.HasValue)
                        {
                            localResult.BirthDate = birthDate;
                        }

                        // Save to DB
                        UserTable.Manager.Save(localResult);
                        return localResult;
                    }
                }
                else
                {
                    // A non-success status is thrown here so that it takes the same path as
                    // transport and parsing errors through the catch below.
                    throw new Exception("Not success");
                }
            }
            catch (Exception e)
            {
                // Only the message survives this rethrow. The exception type and stack trace of
                // the original error are not kept.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Loads the signed-in user from the "me" endpoint in edit context, refreshes the
        /// secure-storage keys, the local row, the followed categories and the OneSignal tags, and
        /// returns the row. If isRemoteOnly is false, a failed request or failed parse falls back
        /// to the row for the cached user_id before the error is rethrown.
        /// </summary>
        public async Task<UserTable> GetCurrentUser(bool isRemoteOnly = false)
        {
            var url = "https://api.example/wp-json/wp/v2/users/me?context=edit";
            var parameters = new Dictionary<string, string>
            {
                {"context","edit"}
            };

            // The query's context=edit is also passed as a signing parameter, so the header helper
            // receives the same parameter set that travels in the URL.
            string oAuthHeader = ServiceHelpers.GetOauthHeader(url, "GET", parameters);

            // A null header is treated as a guest session: the method returns null before any
            // request, and callers such as FollowCategory turn that null into an error.
            if (oAuthHeader == null)
            {
                // Guest
                return null;
            }

            // The cached id is read before the request and before this call overwrites user_id, so
            // the offline fallback uses the id saved by an earlier successful call.
            var cachedUserId = CrossSecureStorage.Current.GetValue("user_id");

            using (var client = new HttpClient(new NativeMessageHandler()))
            {
                try
                {
                    client.DefaultRequestHeaders.Add("Authorization", oAuthHeader);

                    var response = await client.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        var userEmail = CrossSecureStorage.Current.GetValue("user_email", null);
                        var userGravatarUrl = ParseHelper.ToGravatar(userEmail);

                        var content = await response.Content.ReadAsStringAsync();
                        var parsedResponse = JsonConvert.DeserializeObject<Author>(content);

                        // Id is an int?, so this lookup compares against a nullable value; a
                        // missing Id finds no row and leads to an insert, where .Value then
                        // throws.
                        var localResult = UserTable.Manager.Find(x => x.UserId == parsedResponse.Id);

                        var image = parsedResponse.CustomPic;
                        if (string.IsNullOrWhiteSpace(image))
                        {
                            if (!string.IsNullOrWhiteSpace(parsedResponse.AvatarUrls.The96))
                            {
                                image = parsedResponse.AvatarUrls.The96;
                            }
                        }

                        var displayName = parsedResponse.Name;

                        if (!string.IsNullOrWhiteSpace(parsedResponse.FirstName) || !string.IsNullOrWhiteSpace(parsedResponse.LastName))
                        {
                            displayName = parsedResponse.FirstName + " " + parsedResponse.LastName;
                        }

                        DateTime? birthDate = null;
                        if (!string.IsNullOrWhiteSpace(parsedResponse.BirthDay) && !string.IsNullOrWhiteSpace(parsedResponse.BirthMonth) && !string.IsNullOrWhiteSpace(parsedResponse.BirthYear))
                        {
                            birthDate = DateTime.ParseExact(parsedResponse.BirthDay + "-" + parsedResponse.BirthMonth + "-" + parsedResponse.BirthYear, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                            // The birth date is stored as DateTime.ToString() in the current
                            // culture, not in the dd-MM-yyyy form used to parse it, so readers of
                            // user_birthdate must expect that format.
                            CrossSecureStorage.Current.SetValue("user_birthdate", birthDate.ToString());
                        }


                        // These keys are written before the database save, so they change even if
                        // the save below fails. user_name takes the raw Name, while the row's Name
                        // may be the joined first and last name.
                        CrossSecureStorage.Current.SetValue("user_id", parsedResponse.Id.Value.ToString());
                        CrossSecureStorage.Current.SetValue("user_avatar", image);
                        CrossSecureStorage.Current.SetValue("user_name", parsedResponse.Name);
                        // user_email is replaced with the response's Email; the value read a few
                        // lines earlier was taken before this overwrite.
                        CrossSecureStorage.Current.SetValue("user_email", parsedResponse.Email);

                        // Both branches set CategoryIdFollowed and send OneSignal tags from the
                        // same FollowCategory string, so the app state and push tags follow the
                        // server's list whether the row is new or existing.
                        if (localResult == null)
                        {
                            var userTable = new UserTable
                            {
                                Avatar = image,
                                Link = parsedResponse.Link,
                                Name = displayName,
                                UserId = parsedResponse.Id.Value,
                                Description = parsedResponse.Description,
                                FollowCategory = parsedResponse.FollowCategory,
                                Country = parsedResponse.Country,
                                Gender = parsedResponse.Gender
                            };

                            if (birthDate.HasValue)
                            {
                                userTable.BirthDate = birthDate;
                            }

                            App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(parsedResponse.FollowCategory);
                            // Tags are sent after CategoryIdFollowed is set but before the row is
                            // saved, so a save failure still leaves the new tags sent.
                            Com.OneSignal.OneSignal.Current.SendTags(ParseHelper.ParseTags(parsedResponse.FollowCategory));

                            // Save to DB
                            UserTable.Manager.Save(userTable);

                            return userTable;
                        }
                        else
                        {
                            localResult.Avatar = image;
                            localResult.Link = parsedResponse.Link;
                            localResult.Name = displayName;
                            localResult.UserId = parsedResponse.Id.Value;
                            localResult.Description = parsedResponse.Description;
                            localResult.FollowCategory = parsedResponse.FollowCategory;
                            localResult.Country = parsedResponse.Country;
                            localResult.Gender = parsedResponse.Gender;

                            if (birthDate.HasValue)
                            {
                                localResult.BirthDate = birthDate;
                            }

                            // Save to DB
                            UserTable.Manager.Save(localResult);

                            App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(parsedResponse.FollowCategory);
                            Com.OneSignal.OneSignal.Current.SendTags(ParseHelper.ParseTags(parsedResponse.FollowCategory));

                            return localResult;
                        }
                    }
                    else
                    {
                        // Remote-only callers get the failure at once. Other callers first try to
                        // recover with the last signed-in user's cached row.
                        if (isRemoteOnly)
                        {
                            throw new Exception("Not success");
                        }
                        else
                        {
                            // The offline fallback needs a non-blank cached id that parses as an
                            // int and a local row with that id. For example, "42" returns row 42,
                            // while "abc" or a missing row falls through to the throw.
                            if (!string.IsNullOrWhiteSpace(cachedUserId))
                            {
                                int parsedUserId;
                                bool resultParse = int.TryParse(cachedUserId, out parsedUserId);

                                if (resultParse)
                                {
                                    // work in offline
                                    var localResult = UserTable.Manager.Find(x => x.UserId == parsedUserId);

                                    if (localResult != null)
                                    {
                                        return localResult;
                                    }
                                }
                            }

                            // This throw is inside the try, so it is caught below, where the same
                            // cached-row lookup is tried again before the message is rethrown.
                            throw new Exception("Not success");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The catch receives transport errors, JSON and date parsing errors, and the
                    // "Not success" throws from above. The fallback rules match the non-success
                    // branch: remote-only callers always get the error.
                    if (isRemoteOnly)
                    {
                        throw new Exception(ex.Message);
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(cachedUserId))
                        {
                            int parsedUserId;
                            bool resultParse = int.TryParse(cachedUserId, out parsedUserId);

                            if (resultParse)
                            {
                                // work in offline
                                var localResult = UserTable.Manager.Find(x => x.UserId == parsedUserId);

                                if (localResult != null)
                                {
                                    return localResult;
                                }
                            }
                        }
                        throw new Exception(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the signed-in user from the local table alone, using the cached user_id, and
        /// refreshes the avatar, the name and the followed categories from that row. It throws if
        /// no id is cached or no row matches.
        /// </summary>
        public async Task<UserTable> GetCurrentUserLocally()
        {
            await Task.Delay(1);
            // An absent or blank user_id skips the lookup and ends in the "Not success" throw
            // below.
            var cachedUserId = CrossSecureStorage.Current.GetValue("user_id");

            try
            {
                if (!string.IsNullOrWhiteSpace(cachedUserId))
                {
                    // int.Parse throws on a non-numeric cached id. The catch turns that into an
                    // Exception carrying only the parse message.
                    int userId = int.Parse(cachedUserId);
                    // work in offline
                    var localResult = UserTable.Manager.Find(x => x.UserId == userId);

                    if (localResult != null)
                    {
                        // user_id is written back with the same value, while avatar and name come
                        // from the row. user_email and user_birthdate are left as they were.
                        CrossSecureStorage.Current.SetValue("user_id", localResult.UserId.ToString());
                        CrossSecureStorage.Current.SetValue("user_avatar", localResult.Avatar);
                        CrossSecureStorage.Current.SetValue("user_name", localResult.Name);
                        App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(localResult.FollowCategory);
                        return localResult;
                    }
                }

                throw new Exception("Not success");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Posts the edited profile fields as JSON to the "me" endpoint, then stores what the
        /// server returns as the user's row and updates secure storage and the followed categories.
        /// OneSignal tags are not sent here.
        /// </summary>
        public async Task<UserTable> UpdateProfile(UserRegistration registration, string avatarUrl = "")
        {
            try
            {
                var url = "https://api.example/wp-json/wp/v2/users/me";

                // The body is JSON, so no form parameters are passed to the header helper. The
                // header is created before the try body uses it, and a failure here is also caught
                // and rethrown below.
                var header = ServiceHelpers.GetOauthHeader(url, "POST", null);


                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    // The username is split on single spaces: the first piece becomes the first
                    // name and the rest, rejoined with spaces, the last name. "Ana Maria Pop"
                    // gives "Ana" and "Maria Pop". Split always returns at least one element, so
                    // an empty username gives an empty first name. A null username throws here.
                    var nameSplit = registration.Username.Split(' ').ToList();
                    var firstName = string.Empty;
                    var lastName = string.Empty;

                    if (nameSplit.Any())
                    {
                        // first name
                        firstName = nameSplit.FirstOrDefault();

                        // The first element is removed so the remaining pieces form the last name.
                        // A single word such as "Ana" leaves the list empty, and lastName stays
                        // empty.
                        nameSplit.RemoveAt(0);

                        if (nameSplit.Any())
                        {
                            // Doubled spaces produce empty pieces: "Ana  Pop" splits into "Ana",
                            // "" and "Pop", so the last name becomes " Pop" with a leading space.
                            lastName = String.Join(" ", nameSplit);
                        }
                    }

                    // Language is always sent as "en". An empty gender becomes null, and CustomPic
                    // is sent even when it is the default empty string.
                    var author = new Author
                    {
                        FirstName = firstName,
                        LastName = lastName,
                        Country = registration.CountryCode,
                        Language = "en",
                        Gender = !string.IsNullOrEmpty(registration.Gender) ? registration.Gender.ToLowerInvariant() : null,
                        Name = registration.Username,
                        CustomPic = avatarUrl
                    };

                    // Day, month and year are sent as zero-padded strings such as "07", "03" and
                    // "1990". These are the same pieces the response parsing joins back with
                    // dashes.
                    if (registration.Birthday.HasValue)
                    {
                        author.BirthDay = registration.Birthday.Value.ToString("dd");
                        author.BirthMonth = registration.Birthday.Value.ToString("MM");
                        author.BirthYear = registration.Birthday.Value.ToString("yyyy");
                    }
                    else
                    {
                        // Empty strings, unlike nulls, survive NullValueHandling.Ignore, so the
                        // request still includes the three birth fields with empty values when no
                        // birthday is given.
                        author.BirthDay = "";
                        author.BirthMonth = "";
                        author.BirthYear = "";
                    }

                    // Ignoring nulls keeps unset Author properties, such as Id, Link and
                    // FollowCategory here, out of the JSON body.
                    var jsonString = JsonConvert.SerializeObject(author, Formatting.None, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                    client.DefaultRequestHeaders.Add("Authorization", header);

                    var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        var parsedResponse = JsonConvert.DeserializeObject<Author>(responseString);

                        // The row is matched on the id from the response, not on the cached
                        // user_id, so the update lands on whichever row the server identifies.
                        var localResult = UserTable.Manager.Find(x => x.UserId == parsedResponse.Id);

                        var image = parsedResponse.CustomPic;
                        if (string.IsNullOrWhiteSpace(image))
                        {
                            if (!string.IsNullOrWhiteSpace(parsedResponse.AvatarUrls.The96))
                            {
                                image = parsedResponse.AvatarUrls.The96;
                            }
                        }

                        DateTime? birthDate = null;
                        if (!string.IsNullOrWhiteSpace(parsedResponse.BirthDay) && !string.IsNullOrWhiteSpace(parsedResponse.BirthMonth) && !string.IsNullOrWhiteSpace(parsedResponse.BirthYear))
                        {
                            birthDate = DateTime.ParseExact(parsedResponse.BirthDay + "-" + parsedResponse.BirthMonth + "-" + parsedResponse.BirthYear, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                        }

                        // user_name is set from the username the caller typed, not from the
                        // server's Name, and user_email is not updated here.
                        CrossSecureStorage.Current.SetValue("user_id", parsedResponse.Id.Value.ToString());
                        CrossSecureStorage.Current.SetValue("user_avatar", image);
                        CrossSecureStorage.Current.SetValue("user_name", registration.Username);

                        var displayName = parsedResponse.Name;

                        if (!string.IsNullOrWhiteSpace(parsedResponse.FirstName) || !string.IsNullOrWhiteSpace(parsedResponse.LastName))
                        {
                            displayName = parsedResponse.FirstName + " " + parsedResponse.LastName;
                        }

                        if (localResult == null)
                        {
                            var userTable = new UserTable
                            {
                                Avatar = image,
                                Link = parsedResponse.Link,
                                Name = displayName,
                                UserId = parsedResponse.Id.Value,
                                Description = parsedResponse.Description,
                                FollowCategory = parsedResponse.FollowCategory,
                                Country = parsedResponse.Country,
                                Gender = parsedResponse.Gender
                            };

                            if (birthDate.HasValue)
                            {
                                userTable.BirthDate = birthDate;
                            }

                            // CategoryIdFollowed is set before the save here, while the
                            // existing-row branch sets it after the save.
                            App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(parsedResponse.FollowCategory);

                            // Save to DB
                            UserTable.Manager.Save(userTable);

                            return userTable;
                        }
                        else
                        {
                            localResult.Avatar = image;
                            localResult.Link = parsedResponse.Link;
                            localResult.Name = displayName;
                            localResult.UserId = parsedResponse.Id.Value;
                            localResult.Description = parsedResponse.Description;
                            localResult.FollowCategory = parsedResponse.FollowCategory;
                            localResult.Country = parsedResponse.Country;
                            localResult.Gender = parsedResponse.Gender;

                            if (birthDate.HasValue)
                            {
                                localResult.BirthDate = birthDate;
                            }

                            // Save to DB
                            UserTable.Manager.Save(localResult);

                            App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(parsedResponse.FollowCategory);

                            return localResult;
                        }
                    }
                    else
                    {
                        throw new Exception("Not success");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Adds one category to the signed-in user's follow list on the server and stores the
        /// returned list locally. It first calls GetCurrentUser(true), which also refreshes
        /// storage, the row and the tags, and throws if that call fails or the user is a guest.
        /// </summary>
        public async Task<UserTable> FollowCategory(int categoryId)
        {
            try
            {
                // Remote-only mode means a stale cached row is never used as the base for the new
                // follow list, and any server failure stops the follow.
                var currentUser = await GetCurrentUser(true);

                if (currentUser == null)
                {
                    throw new Exception("Can not get current user");
                }

                // The update goes to the user's own id endpoint rather than to "me", using the id
                // just returned by the server.
                var url = "https://api.example/wp-json/wp/v2/users/" + currentUser.UserId.ToString();

                var header = ServiceHelpers.GetOauthHeader(url, "POST", null);


                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    string followCategory = string.Empty;

                    // New ids are appended to the cached follow list once: following 5 when the
                    // list is "3,5" sends "3,5".
                    if (string.IsNullOrWhiteSpace(currentUser.FollowCategory))
                    {
                        // With no current follows, the list is just the new id, for example "5".
                        followCategory = categoryId.ToString();
                    }
                    else
                    {
                        followCategory = ParseHelper.ParseFollowCategory(ParseHelper.ParseFollowCategory(currentUser.FollowCategory + "," + categoryId.ToString()));
                    }

                    var author = new Author
                    {
                        FollowCategory = followCategory
                    };

                    // Only FollowCategory is non-null on this Author, so the body carries that
                    // single field.
                    var jsonString = JsonConvert.SerializeObject(author, Formatting.None, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                    client.DefaultRequestHeaders.Add("Authorization", header);

                    var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        var parsedResponse = JsonConvert.DeserializeObject<Author>(responseString);

                        var localResult = UserTable.Manager.Find(x => x.UserId == parsedResponse.Id);

                        var image = parsedResponse.CustomPic;
                        if (string.IsNullOrWhiteSpace(image))
                        {
                            if (!string.IsNullOrWhiteSpace(parsedResponse.AvatarUrls.The96))
                            {
                                image = parsedResponse.AvatarUrls.The96;
                            }
                        }

                        var displayName = parsedResponse.Name;

                        if (!string.IsNullOrWhiteSpace(parsedResponse.FirstName) || !string.IsNullOrWhiteSpace(parsedResponse.LastName))
                        {
                            displayName = parsedResponse.FirstName + " " + parsedResponse.LastName;
                        }

                        // A new row gets every profile field from the response, while an existing
                        // row has only FollowCategory replaced, so its other fields keep what
                        // GetCurrentUser(true) just saved.
                        if (localResult == null)
                        {
                            var userTable = new UserTable
                            {
                                Avatar = image,
                                Link = parsedResponse.Link,
                                Name = displayName,
                                UserId = parsedResponse.Id.Value,
                                Description = parsedResponse.Description,
                                FollowCategory = parsedResponse.FollowCategory,
                                Gender = parsedResponse.Gender,
                                Country = parsedResponse.Country
                            };

                            // The birth fields are parsed only for a new row, with the same
                            // all-present rule and dd-MM-yyyy format as the other methods.
                            if (!string.IsNullOrWhiteSpace(parsedResponse.BirthDay) && !string.IsNullOrWhiteSpace(parsedResponse.BirthMonth) && !string.IsNullOrWhiteSpace(parsedResponse.BirthYear))
                            {
                                userTable.BirthDate = DateTime.ParseExact(parsedResponse.BirthDay + "-" + parsedResponse.BirthMonth + "-" + parsedResponse.BirthYear, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                            }

                            // Save to DB
                            UserTable.Manager.Save(userTable);

                            // user_id is written only when a new row is created. The existing-row
                            // branch leaves secure storage untouched.
                            CrossSecureStorage.Current.SetValue("user_id", parsedResponse.Id.ToString());

                            return userTable;
                        }
                        else
                        {
                            // CategoryIdFollowed and the OneSignal tags are not updated in this
                            // method, so they keep the values set by the GetCurrentUser(true) call
                            // before the request.
                            localResult.FollowCategory = parsedResponse.FollowCategory;
                            // Save to DB
                            UserTable.Manager.Save(localResult);

                            return localResult;
                        }
                    }
                    else
                    {
                        throw new Exception("Not success");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the whole follow list with the given comma-joined string, both on the server
        /// and in the local row. Before the request, it removes the OneSignal tags named in
        /// Constants.IdentifiedOldCategories and sends tags built from the new string.
        /// </summary>
        public async Task<UserTable> FollowCategory(string followCategory)
        {
            try
            {
                // GetCurrentUser(true) is awaited before the tag changes, so a guest or a failed
                // profile load stops the method before any tags are touched.
                var currentUser = await GetCurrentUser(true);

                if (currentUser == null)
                {
                    throw new Exception("Can not get current user");
                }

                var url = "https://api.example/wp-json/wp/v2/users/" + currentUser.UserId.ToString();

                var header = ServiceHelpers.GetOauthHeader(url, "POST", null);

                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    // clear old tags:
                    Com.OneSignal.OneSignal.Current.DeleteTags(Helpers.Constants.IdentifiedOldCategories.Select(x => x.ToString()).ToArray());

                    // send newly follow category tags:
                    Com.OneSignal.OneSignal.Current.SendTags(ParseHelper.ParseTags(followCategory));

                    // The tags have already been changed by the time this body is sent, so a
                    // failed POST leaves the new tags in place while the server and the local row
                    // keep the old list.
                    var author = new Author
                    {
                        FollowCategory = followCategory
                    };

                    var jsonString = JsonConvert.SerializeObject(author, Formatting.None, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                    client.DefaultRequestHeaders.Add("Authorization", header);

                    var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        var parsedResponse = JsonConvert.DeserializeObject<Author>(responseString);

                        var localResult = UserTable.Manager.Find(x => x.UserId == parsedResponse.Id);

                        // The avatar and the display name are worked out only when a new row has
                        // to be inserted. An existing row has just its FollowCategory replaced.
                        if (localResult == null)
                        {
                            var image = parsedResponse.CustomPic;
                            if (string.IsNullOrWhiteSpace(image))
                            {
                                if (!string.IsNullOrWhiteSpace(parsedResponse.AvatarUrls.The96))
                                {
                                    image = parsedResponse.AvatarUrls.The96;
                                }
                            }

                            var displayName = parsedResponse.Name;

                            if (!string.IsNullOrWhiteSpace(parsedResponse.FirstName) || !string.IsNullOrWhiteSpace(parsedResponse.LastName))
                            {
                                displayName = parsedResponse.FirstName + " " + parsedResponse.LastName;
                            }

                            var userTable = new UserTable
                            {
                                Avatar = image,
                                Link = parsedResponse.Link,
                                Name = displayName,
                                UserId = parsedResponse.Id.Value,
                                Description = parsedResponse.Description,
                                FollowCategory = parsedResponse.FollowCategory,
                                Gender = parsedResponse.Gender,
                                Country = parsedResponse.Country
                            };

                            if (!string.IsNullOrWhiteSpace(parsedResponse.BirthDay) && !string.IsNullOrWhiteSpace(parsedResponse.BirthMonth) && !string.IsNullOrWhiteSpace(parsedResponse.BirthYear))
                            {
                                userTable.BirthDate = DateTime.ParseExact(parsedResponse.BirthDay + "-" + parsedResponse.BirthMonth + "-" + parsedResponse.BirthYear, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                            }

                            // Save to DB
                            UserTable.Manager.Save(userTable);

                            CrossSecureStorage.Current.SetValue("user_id", parsedResponse.Id.ToString());

                            return userTable;
                        }
                        else
                        {
                            // The stored list is the server's echo of FollowCategory, not the
                            // string the caller passed, so any normalization by the server is what
                            // ends up saved.
                            localResult.FollowCategory = parsedResponse.FollowCategory;
                            // Save to DB
                            UserTable.Manager.Save(localResult);

                            return localResult;
                        }
                    }
                    else
                    {
                        throw new Exception("Not success");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Removes one category from the follow list and posts the shortened list. It throws "this
        /// topic is not followed" when the cached list is blank or the id is not in the list built
        /// below.
        /// </summary>
        public async Task<UserTable> UnfollowCategory(int categoryId)
        {
            try
            {
                var currentUser = await GetCurrentUser(true);

                if (currentUser == null)
                {
                    throw new Exception("Can not get current user");
                }

                // The URL is interpolated from the same UserId the other follow methods use, so it
                // names the same endpoint as FollowCategory.
                var url = $"https://api.example/wp-json/wp/v2/users/{currentUser.UserId}";

                // The header is built before the follow-list checks, so it is created even when
                // the method then throws for an unfollowed topic.
                var header = ServiceHelpers.GetOauthHeader(url, "POST", null);

                string followCategory = string.Empty;

                // A blank follow list ends the method before any request, because there is nothing
                // to remove.
                if (string.IsNullOrWhiteSpace(currentUser.FollowCategory))
                {
                    throw new Exception("this topic is not followed");
                }

                var intList = ParseHelper.ParseFollowCategory(currentUser.UserId);

                // The category must be present in intList; otherwise the method throws without
                // contacting the server.
                var isFollowed = intList.Contains(categoryId);

                if (!isFollowed)
                {
                    throw new Exception("this topic is not followed");
                }

                // Removing the id and joining the rest with commas turns 3, 5 and 8 minus 5 into
                // "3,8". Removing the last id gives an empty string, which is non-null and so is
                // still sent.
                intList.Remove(categoryId);

                followCategory = String.Join(",", intList.Select(x => x.ToString()).ToArray());

                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    var author = new Author
                    {
                        FollowCategory = followCategory
                    };

                    var jsonString = JsonConvert.SerializeObject(author, Formatting.None, new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                    client.DefaultRequestHeaders.Add("Authorization", header);

                    var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        var parsedResponse = JsonConvert.DeserializeObject<Author>(responseString);

                        var localResult = UserTable.Manager.Find(x => x.UserId == parsedResponse.Id);

                        // The response handling matches FollowCategory(string): a full insert when
                        // no local row exists, otherwise only FollowCategory is replaced. No tags
                        // or CategoryIdFollowed changes are made here.
                        if (localResult == null)
                        {
                            var image = parsedResponse.CustomPic;
                            if (string.IsNullOrWhiteSpace(image))
                            {
                                if (!string.IsNullOrWhiteSpace(parsedResponse.AvatarUrls.The96))
                                {
                                    image = parsedResponse.AvatarUrls.The96;
                                }
                            }

                            var displayName = parsedResponse.Name;

                            if (!string.IsNullOrWhiteSpace(parsedResponse.FirstName) || !string.IsNullOrWhiteSpace(parsedResponse.LastName))
                            {
                                displayName = parsedResponse.FirstName + " " + parsedResponse.LastName;
                            }

                            var userTable = new UserTable
                            {
                                Avatar = image,
                                Link = parsedResponse.Link,
                                Name = displayName,
                                UserId = parsedResponse.Id.Value,
                                Description = parsedResponse.Description,
                                FollowCategory = parsedResponse.FollowCategory,
                                Gender = parsedResponse.Gender,
                                Country = parsedResponse.Country
                            };

                            if (!string.IsNullOrWhiteSpace(parsedResponse.BirthDay) && !string.IsNullOrWhiteSpace(parsedResponse.BirthMonth) && !string.IsNullOrWhiteSpace(parsedResponse.BirthYear))
                            {
                                userTable.BirthDate = DateTime.ParseExact(parsedResponse.BirthDay + "-" + parsedResponse.BirthMonth + "-" + parsedResponse.BirthYear, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                            }

                            // Save to DB
                            UserTable.Manager.Save(userTable);

                            CrossSecureStorage.Current.SetValue("user_id", parsedResponse.Id.ToString());

                            return userTable;
                        }
                        else
                        {
                            // The saved list is the one the server returns, which is the value
                            // later calls read as currentUser.FollowCategory.
                            localResult.FollowCategory = parsedResponse.FollowCategory;
                            // Save to DB
                            UserTable.Manager.Save(localResult);

                            return localResult;
                        }
                    }
                    else
                    {
                        throw new Exception("Not success");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Uploads image bytes to the media endpoint as a single multipart part and returns a Media
        /// object whose Full is the uploaded avatar's raw URL taken from the response. It does not
        /// change the user's row or CustomPic; callers pass that URL on, for example to
        /// UpdateProfile's avatarUrl.
        /// </summary>
        public async Task<Media> UpdateProfilePicture(byte[] imageSource, string filename)
        {
            try
            {

                var url = "https://api.example/wp-json/wp/v2/media";

                // No form parameters are passed for signing, because the multipart body is not
                // given to the header helper.
                var header = ServiceHelpers.GetOauthHeader(url, "POST", null);


                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    client.DefaultRequestHeaders.Add("Authorization", header);


                    // One part named "file" carries the image. The server reads the upload from
                    // that field name.
                    var multiPartContent = new MultipartFormDataContent();
                    ByteArrayContent byteArrayContent = new ByteArrayContent(imageSource);

                    // The part is always labelled image/jpeg and the file name always gets ".jpg",
                    // whatever the bytes hold, so "me" becomes "me.jpg".
                    byteArrayContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpeg");
                    byteArrayContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "file",
                        FileName = filename + ".jpg"
                    };

                    multiPartContent.Add(byteArrayContent);


                    var response = await client.PostAsync(url, multiPartContent);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        // Only Avatar.Raw is read from the response; the other Media fields stay
                        // at their defaults.
                        var parsedResponse = JsonConvert.DeserializeObject<UploadPictureResponse>(content);
                        return new Media
                        {
                            Full = parsedResponse.Avatar.Raw
                        };
                    }
                    else
                    {
                        throw new Exception("Not success");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same upload as the byte-array overload, but the part streams from imageSource. Reading
        /// starts at the stream's current position, so a stream already read to its end sends an
        /// empty file.
        /// </summary>
        public async Task<Media> UpdateProfilePicture(Stream imageSource, string filename)
        {
            try
            {

                var url = "https://api.example/wp-json/wp/v2/media";

                var header = ServiceHelpers.GetOauthHeader(url, "POST", null);


                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    client.DefaultRequestHeaders.Add("Authorization", header);


                    var multiPartContent = new MultipartFormDataContent();
                    // StreamContent reads the caller's stream during PostAsync, so the stream must
                    // stay open until the returned task completes.
                    StreamContent streamContent = new StreamContent(imageSource);

                    streamContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpeg");
                    streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "file",
                        FileName = filename + ".jpg"
                    };

                    multiPartContent.Add(streamContent);


                    var response = await client.PostAsync(url, multiPartContent);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        var parsedResponse = JsonConvert.DeserializeObject<UploadPictureResponse>(content);
                        return new Media
                        {
                            Full = parsedResponse.Avatar.Raw
                        };
                    }
                    else
                    {
                        throw new Exception("Not success");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Get all posts liked by current user
        /// </summary>
        public async Task<List<VoteResponse>> GetUserLikedPost()
        {
            // Lists the vote records visible to the signed-in user. The request has no query
            // parameters, so null is passed for signing.
            var url = "https://api.example/wp-json/wp/v2/votes";
            var header = ServiceHelpers.GetOauthHeader(url, "GET", null);

            using (var client = new HttpClient(new NativeMessageHandler()))
            {
                try
                {
                    client.DefaultRequestHeaders.Add("Authorization", header);
                    // ConfigureAwait(false) lets the body read and deserialization continue off
                    // the caller's context.
                    var response = await client.GetAsync(url).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        return JsonConvert.DeserializeObject<List<VoteResponse>>(content);
                    }

                    // A non-success status and an exception both give null, so callers cannot tell
                    // an error from a failed request by the result alone. An empty list means the
                    // server returned no votes.
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Like a post
        /// </summary>
        public async Task<VoteResponse> LikePost(int id)
        {
            // Karma is sent as 1 with the post id. The same dictionary goes to the header helper
            // and to the form body, so the parameters used for signing match those sent.
            var url = "https://api.example/wp-json/wp/v2/votes";
            var parameters = new Dictionary<string, string>
            {
                {"karma","1"},
                {"post",id.ToString() }
            };

            var header = ServiceHelpers.GetOauthHeader(url, "POST", parameters);

            using (var client = new HttpClient(new NativeMessageHandler()))
            {
                try
                {
                    client.DefaultRequestHeaders.Add("Authorization", header);
                    // The body is form-urlencoded, unlike the JSON posts in the profile methods,
                    // which pass null parameters for signing.
                    var content = new FormUrlEncodedContent(parameters);
                    var response = await client.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var result = await response.Content.ReadAsStringAsync();

                        var parsedResponse = JsonConvert.DeserializeObject<VoteResponse>(result);
                        // After a successful vote, the cached news row for the voted post has its
                        // like count raised by one locally, so the count changes without
                        // refetching the post.
                        var newsTable = NewsTable.Manager.Find(x => x.NewsId == parsedResponse.PostId);
                        if (newsTable != null)
                        {
                            // LikeCount is stored as text, so "12" becomes 13 and is saved back as
                            // "13". Text that does not parse as an int throws, and the catch then
                            // returns null even though the server accepted the vote.
                            int newLikeCount = int.Parse(newsTable.LikeCount) + 1;
                            newsTable.LikeCount = newLikeCount.ToString();
                            // Save to DB
                            NewsTable.Manager.Save(newsTable);
                        }

                        return parsedResponse;
                    }

                    // A non-success status gives null and leaves the local like count unchanged.
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Remove a like from a post
        /// </summary>
        public async Task<VoteResponse> DeleteLike(long voteId)
        {
            // Deletes a vote by its own id, not by the post id; the post to adjust comes from the
            // PostId in the response.
            var url = "https://api.example/wp-json/wp/v2/votes/" + voteId.ToString();
            // DELETE carries no body, so null is passed for signing.
            var header = ServiceHelpers.GetOauthHeader(url, "DELETE", null);

            using (var client = new HttpClient(new NativeMessageHandler()))
            {
                try
                {
                    client.DefaultRequestHeaders.Add("Authorization", header);
                    var response = await client.DeleteAsync(url).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        var result = await response.Content.ReadAsStringAsync();

                        var parsedResponse = JsonConvert.DeserializeObject<VoteResponse>(result);

                        // Mirrors LikePost: the cached news row for the response's PostId has its
                        // like count lowered by one, for example "12" to "11".
                        var newsTable = NewsTable.Manager.Find(x => x.NewsId == parsedResponse.PostId);
                        if (newsTable != null)
                        {
                            // An unparsable LikeCount throws here, and the catch returns null
                            // after the server has already removed the vote.
                            int likeCount = int.Parse(newsTable.LikeCount) - 1;
                            newsTable.LikeCount = likeCount.ToString();
                            // Save to DB
                            NewsTable.Manager.Save(newsTable);
                        }

                        return parsedResponse;
                    }

                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Posts a new password as a form field to the "me" endpoint. On success it returns the
        /// response body read as a JSON string value; on a non-success status it returns the
        /// response's text form; on any exception it returns null.
        /// </summary>
        public async Task<string> ChangePassword(string newPassword)
        {
            var url = "https://api.example/wp-json/wp/v2/users/me";
            // A null password is sent as an empty string, so the field is always present both in
            // the signed parameters and in the body.
            var parameters = new Dictionary<string, string>
            {
                {"password", newPassword ?? string.Empty }
            };

            using (var client = new HttpClient(new NativeMessageHandler()))
            {
                try
                {
                    // The header is built inside the try, unlike most other methods, so a failure
                    // while signing is caught and returns null.
                    var header = ServiceHelpers.GetOauthHeader(url, "POST", parameters);
                    client.DefaultRequestHeaders.Add("Authorization", header);

                    var content = new FormUrlEncodedContent(parameters);
                    var response = await client.PostAsync(url, content).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        var result = await response.Content.ReadAsStringAsync();
                        // The body is deserialized as a single JSON string, so a body that is a
                        // JSON object rather than a quoted string throws, and the catch returns
                        // null.
                        return JsonConvert.DeserializeObject<string>(result);
                    }

                    // For a failed status, the caller gets HttpResponseMessage.ToString(), the
                    // status line and headers as text, rather than an exception or null.
                    return response.ToString();
                }
                catch (Exception)
                {
                    // Transport failures, header errors and deserialization errors all give null,
                    // which callers must check for before using the result.
                    return null;
                }
            }
        }
    }
}
