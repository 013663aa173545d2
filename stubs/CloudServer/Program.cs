// Stand-in for the game's cloud server, which is not to be had: a plain HTTP service on
// 127.0.0.1 that answers, in plain text, the requests that CloudService.ConnectionManager,
// WorldBrowser and SlotSelectorMenu make. It keeps everything in a folder of its own:
// accounts.txt and worlds.txt (one tab-separated line each), each uploaded world as <id>.zip
// (its preview is the zip's preview.jpg), debug uploads as debug<n>.zip, and, if present,
// status.txt as the whole status answer (status, status message, message of the day).
// Usage: CloudServer <port> [folder]   (the folder defaults to CloudData)
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CloudServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            WebApplication app = Start(int.Parse(args[0]), args.Length > 1 ? args[1] : "CloudData");
            Console.WriteLine("Cloud stand-in on " + app.Urls.First() + "/");
            app.WaitForShutdown();
        }

        /// <summary>Starts serving; port 0 takes a free port, which app.Urls then names.</summary>
        public static WebApplication Start(int port, string folder)
        {
            Store store = new Store(folder);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + port);

            app.MapGet("/status", () => store.Status());
            app.MapGet("/user", (string device) => store.User(device ?? ""));
            app.MapGet("/account", (int account, string name) => store.Rename(account, name));
            app.MapGet("/slots", (int account) => store.Slots(account));
            app.MapGet("/worlds", (int account, int id, int start, int end) => store.Worlds(account, id, start, end));
            app.MapGet("/visibility", (int id, int visibility) => store.SetVisibility(id, visibility));
            app.MapGet("/worlds/{id:int}.zip", (int id) => store.Download(id));
            app.MapGet("/previews/{id:int}.jpg", (int id) => store.Preview(id));
            app.MapPost("/upload", async (HttpRequest request) => store.Upload(await request.ReadFormAsync()));
            app.MapPost("/debugupload", async (HttpRequest request) => store.DebugUpload(await request.ReadFormAsync()));
            app.Start();
            return app;
        }
    }

    /// <summary>
    /// accounts.txt: id, device, name, permissions, then the world id in each of the three slots
    /// (-1: free). worlds.txt: id, account, visibility (0: public), version, name. Ids count
    /// from 1; nothing is ever deleted.
    /// </summary>
    class Store
    {
        private readonly string mFolder;

        public Store(string folder)
        {
            mFolder = folder;
            Directory.CreateDirectory(folder);
        }

        private string PathOf(string name) { return Path.Combine(mFolder, name); }

        private List<string[]> Read(string name)
        {
            if (!File.Exists(PathOf(name))) return new List<string[]>();
            return File.ReadAllLines(PathOf(name)).Select(l => l.Split('\t')).ToList();
        }

        private void Write(string name, List<string[]> rows)
        {
            File.WriteAllLines(PathOf(name), rows.Select(r => string.Join("\t", r)));
        }

        private static string[] Find(List<string[]> rows, int id)
        {
            return rows.Find(r => r[0] == id.ToString());
        }

        /// <summary>id, size, visibility, version, author, name: the browser's WorldInfo.</summary>
        private string Line(string[] world, List<string[]> accounts)
        {
            long size = new FileInfo(PathOf(world[0] + ".zip")).Length;
            string author = Find(accounts, int.Parse(world[1]))[2];
            return string.Join("\t", world[0], size, world[2], world[3], author, world[4]);
        }

        public IResult Status()
        {
            if (File.Exists(PathOf("status.txt"))) return Results.Text(File.ReadAllText(PathOf("status.txt")));
            return Results.Text("0\nOnline\nWelcome to the Discovery cloud stand-in!");
        }

        /// <summary>The device's account, made on its first visit: id, name, permissions.</summary>
        public IResult User(string device)
        {
            lock (this)
            {
                List<string[]> accounts = Read("accounts.txt");
                string[] account = accounts.Find(r => r[1] == device);
                if (account == null)
                {
                    int id = accounts.Count + 1;
                    account = new[] { id.ToString(), device, "Player" + id, "0", "-1", "-1", "-1" };
                    accounts.Add(account);
                    Write("accounts.txt", accounts);
                }
                return Results.Text(account[0] + "\n" + account[2] + "\n" + account[3]);
            }
        }

        public IResult Rename(int id, string name)
        {
            lock (this)
            {
                List<string[]> accounts = Read("accounts.txt");
                string[] account = Find(accounts, id);
                if (account == null) return Results.NotFound("unknown account");
                account[2] = name;
                Write("accounts.txt", accounts);
                return Results.Text(name);
            }
        }

        /// <summary>Three lines: the name of the world in each slot, empty where it is free.</summary>
        public IResult Slots(int id)
        {
            lock (this)
            {
                string[] account = Find(Read("accounts.txt"), id);
                if (account == null) return Results.NotFound("unknown account");
                List<string[]> worlds = Read("worlds.txt");
                return Results.Text(string.Join("\n", account.Skip(4).Select(w => w == "-1" ? "" : Find(worlds, int.Parse(w))[4])));
            }
        }

        /// <summary>
        /// Entries start to end (not included) of one account's worlds, or of all public worlds
        /// when account is -1; id other than -1 keeps only that world.
        /// </summary>
        public IResult Worlds(int account, int id, int start, int end)
        {
            lock (this)
            {
                List<string[]> accounts = Read("accounts.txt");
                IEnumerable<string[]> found = Read("worlds.txt").Where(w =>
                    (id == -1 || w[0] == id.ToString()) && (account == -1 ? w[2] == "0" : w[1] == account.ToString()));
                return Results.Text(string.Join("\n", found.Skip(start).Take(end - start).Select(w => Line(w, accounts))));
            }
        }

        public IResult SetVisibility(int id, int visibility)
        {
            lock (this)
            {
                List<string[]> worlds = Read("worlds.txt");
                string[] world = Find(worlds, id);
                if (world == null) return Results.NotFound("unknown world");
                world[2] = visibility.ToString();
                Write("worlds.txt", worlds);
                return Results.Text(Line(world, Read("accounts.txt")));
            }
        }

        public IResult Download(int id)
        {
            if (!File.Exists(PathOf(id + ".zip"))) return Results.NotFound("unknown world");
            return Results.File(File.ReadAllBytes(PathOf(id + ".zip")), "application/x-zip-compressed");
        }

        public IResult Preview(int id)
        {
            if (!File.Exists(PathOf(id + ".zip"))) return Results.NotFound("unknown world");
            using (ZipArchive zip = ZipFile.OpenRead(PathOf(id + ".zip")))
            {
                ZipArchiveEntry entry = zip.GetEntry("preview.jpg");
                if (entry == null) return Results.NotFound("no preview");
                MemoryStream jpg = new MemoryStream();
                using (Stream s = entry.Open()) s.CopyTo(jpg);
                return Results.File(jpg.ToArray(), "image/jpeg");
            }
        }

        /// <summary>
        /// Fields account, slot, name, version and one file: the world goes into the account's
        /// slot, replacing the world there under the same id. New worlds are public.
        /// </summary>
        public IResult Upload(IFormCollection form)
        {
            lock (this)
            {
                List<string[]> accounts = Read("accounts.txt");
                string[] account = Find(accounts, int.Parse(form["account"]));
                int slot = int.Parse(form["slot"]);
                if (account == null) return Results.NotFound("unknown account");
                if (slot < 0 || slot > 2) return Results.BadRequest("no such slot");
                List<string[]> worlds = Read("worlds.txt");
                string[] world = account[4 + slot] == "-1" ? null : Find(worlds, int.Parse(account[4 + slot]));
                if (world == null)
                {
                    world = new[] { (worlds.Count + 1).ToString(), account[0], "0", "", "" };
                    worlds.Add(world);
                    account[4 + slot] = world[0];
                    Write("accounts.txt", accounts);
                }
                world[3] = form["version"];
                world[4] = form["name"];
                Write("worlds.txt", worlds);
                using (FileStream file = File.Create(PathOf(world[0] + ".zip")))
                    form.Files[0].CopyTo(file);
                return Results.Text(world[0]);
            }
        }

        /// <summary>A world sent for debugging after a failed save: kept as debug&lt;n&gt;.zip.</summary>
        public IResult DebugUpload(IFormCollection form)
        {
            lock (this)
            {
                int n = Directory.GetFiles(mFolder, "debug*.zip").Length + 1;
                using (FileStream file = File.Create(PathOf("debug" + n + ".zip")))
                    form.Files[0].CopyTo(file);
                return Results.Text(n.ToString());
            }
        }
    }
}
