// Stand-in for the magazine site's data (WordPress users, posts, categories, comments, votes, pages, and the
// Facebook accounts the site learns of through Facebook): the shape of seed.json, held in memory while the
// site runs, and the blank placeholder PNG that stands in for every picture of the seed.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

public class Seed
{
    public List<Category> Categories;
    public List<User> Users;
    public List<FacebookAccount> Facebook;
    public List<Post> Posts;
    public List<Comment> Comments;
    public List<Vote> Votes;
    public Dictionary<string, Page> Pages;
}

public class Category { public int Id, Parent; public string Name; }

// Profile holds the user's fields as the REST API names them (name, first_name, country, follow_category...).
public class User { public int Id; public string Email, Password; public Dictionary<string, string> Profile; }

// User is the id of the linked site user, 0 while the Facebook account is linked to none.
public class FacebookAccount { public string Token, Email, Name; public int User; }

// AppContent is a string (an image URL) or an object (The Works: Description and Images), sent as its JSON text.
public class Post
{
    public int Id, Author;
    public DateTime Date;
    public List<int> Categories;
    public string Title, Content, Image;
    public JsonElement AppContent;
}

public class Comment { public long Id, Parent; public int Post, Author; public DateTime Date; public string Content; }

public class Vote { public long Id; public int User, Post, Karma; }

public class Page { public string Title, Image, Content, DonatePageLink; }

// A request token until /oauth1/access, then an access token; User is 0 until authorize ties it to a user.
public class Token { public string Secret, Verifier; public int User; }

public static class Png
{
    // A light grey 8-bit greyscale PNG of the given size.
    public static byte[] Blank(int width, int height)
    {
        var raw = new byte[(width + 1) * height];
        for (var i = 0; i < raw.Length; i++)
        {
            raw[i] = (byte)(i % (width + 1) == 0 ? 0 : 0xDD);
        }
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
        {
            z.Write(raw);
        }
        var ihdr = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
        ihdr[8] = 8;
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream png, string type, byte[] data)
    {
        var head = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
        png.Write(head);
        var body = new byte[4 + data.Length];
        Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
        data.CopyTo(body, 4);
        png.Write(body);
        uint crc = 0xFFFFFFFF;
        foreach (var b in body)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
        }
        BinaryPrimitives.WriteUInt32BigEndian(head, ~crc);
        png.Write(head);
    }
}
