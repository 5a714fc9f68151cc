// Stand-in for the service's backend: catalogue search, placeholder media files and image uploads.
using System.IO.Compression;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Backend;

public partial class Server
{
    /// FillerMicroService searchCatalog [text, {types, userId}] (and the UserInterface variant [{types, userid}, text]):
    /// clips by title, shows (channels) and publishers by name; case-insensitive substring.
    JToken SearchCatalog(JArray a)
    {
        int textAt = a.Count > 0 && a[0].Type == JTokenType.String ? 0 : 1;
        string text = Str(a, textAt)?.Trim() ?? "";
        var options = a.ElementAtOrDefault(1 - textAt) as JObject ?? new JObject();
        var types = options["types"]?.Values<string>().ToList() ?? new List<string> { "clip", "show", "publisher" };
        int viewer = (int?)(options["userId"] ?? options["userid"]) ?? 0;
        bool Match(JToken s) => text.Length > 0 && ((string)s)?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;

        var clips = types.Contains("clip") ? Catalogue.Clips.Where(c => Match(c["title"])) : Enumerable.Empty<JObject>();
        var shows = types.Contains("show") ? Catalogue.Channels.Where(c => Match(c["title"])) : Enumerable.Empty<JObject>();
        var publishers = types.Contains("publisher")
            ? Catalogue.Publishers.Where(p => p["tunable"] != null && Match(p["name"])).Select(p => (JObject)p["tunable"])
            : Enumerable.Empty<JObject>();
        return new JObject
        {
            ["clips"] = ClipArray(clips, viewer),
            ["shows"] = new JArray(shows.Select(s => s.DeepClone())),
            ["publishers"] = new JArray(publishers.Select(p => p.DeepClone())),
        };
    }

    void Media(HttpListenerContext ctx, string path)
    {
        var upload = System.Text.RegularExpressions.Regex.Match(path, @"^uploads/(\d+)(_c)?\.jpg$");
        if (upload.Success && int.Parse(upload.Groups[1].Value) is int n && n >= 1 && n <= m_Uploads.Count)
            Reply(ctx, 200, "image/jpeg", m_Uploads[n - 1]);
        else if (path.EndsWith(".html") || path == "recover")
        {
            string title = path == "recover" ? "Account recovery" : Path.GetFileNameWithoutExtension(path);
            Reply(ctx, 200, "text/html", Encoding.UTF8.GetBytes($"<html><head><title>{title}</title></head><body><h1>{title}</h1></body></html>"));
        }
        else
            Reply(ctx, 200, "image/png", BlankPng);
    }

    /// POST /upload: multipart/form-data with a part named "file" holding "data:image/jpeg;base64,…".
    void Upload(HttpListenerContext ctx, byte[] body)
    {
        string contentType = ctx.Request.ContentType ?? "";
        int b = contentType.IndexOf("boundary=", StringComparison.Ordinal);
        if (ctx.Request.Headers["X-Uploader"] == null || b < 0)
        {
            Reply(ctx, 400, "text/plain", Encoding.UTF8.GetBytes("multipart upload with an X-Uploader header expected"));
            return;
        }
        string boundary = "--" + contentType.Substring(b + "boundary=".Length).Trim('"');
        string text = Encoding.Latin1.GetString(body);
        var part = text.Split(boundary).FirstOrDefault(x => x.Contains("name=\"file\""));
        int start = part?.IndexOf("\r\n\r\n", StringComparison.Ordinal) ?? -1;
        if (start < 0)
        {
            Reply(ctx, 400, "text/plain", Encoding.UTF8.GetBytes("no part named \"file\""));
            return;
        }
        string content = part.Substring(start + 4);
        if (content.EndsWith("\r\n")) content = content[..^2];
        byte[] bytes;
        try
        {
            bytes = content.StartsWith("data:") ? Convert.FromBase64String(content.Substring(content.IndexOf(',') + 1).Trim())
                                                : Encoding.Latin1.GetBytes(content);
        }
        catch (FormatException)
        {
            Reply(ctx, 400, "text/plain", Encoding.UTF8.GetBytes("bad base64 data"));
            return;
        }
        m_Uploads.Add(bytes);
        int n = m_Uploads.Count;
        Reply(ctx, 200, new JObject
        {
            ["url"] = $"https://media.backend.example/uploads/{n}.jpg",
            ["compressedUrl"] = $"https://media.backend.example/uploads/{n}_c.jpg",
        });
    }

    static readonly byte[] BlankPng = MakePng(4, 4, 0xC8);

    /// A width x height grey RGB PNG.
    static byte[] MakePng(int width, int height, byte grey)
    {
        var raw = new byte[height * (1 + width * 3)];
        for (int y = 0; y < height; y++)
            Array.Fill(raw, grey, y * (1 + width * 3) + 1, width * 3);   // filter byte 0, then the pixels
        using var zipped = new MemoryStream();
        using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) z.Write(raw);

        using var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        var header = new byte[13];
        WriteBigEndian(header, 0, (uint)width);
        WriteBigEndian(header, 4, (uint)height);
        header[8] = 8;   // bit depth
        header[9] = 2;   // colour type RGB
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", zipped.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream png, string type, byte[] data)
    {
        var bytes = new byte[12 + data.Length];
        WriteBigEndian(bytes, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, bytes, 4);
        data.CopyTo(bytes, 8);
        WriteBigEndian(bytes, 8 + data.Length, Crc32(bytes, 4, 4 + data.Length));
        png.Write(bytes);
    }

    static void WriteBigEndian(byte[] b, int at, uint v)
    {
        b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
    }

    static uint Crc32(byte[] b, int start, int count)
    {
        uint crc = 0xFFFFFFFF;
        for (int i = start; i < start + count; i++)
        {
            crc ^= b[i];
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        return ~crc;
    }
}
