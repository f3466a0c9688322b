/*
 * Base for the scene tests, built anew by xUnit for each test. Its constructor moves the process
 * into a new temp folder, starts an HttpListener on a free loopback port that answers from the
 * published dictionary, and puts both download addresses into Settings. A test Publishes a
 * version, writes a save, then calls Run with buttons and checks the output and files; Dispose
 * stops the server and deletes the folder. Tests run one at a time because each changes the
 * current folder, Console.Out and PlayerLoop's static lists.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the example's scene in a fresh current folder, against a web server on 127.0.0.1
// that publishes the zips the test makes.
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// On Unix this path has no root, so it resolves inside each test's fresh folder.
    /// </summary>
    protected const string SavePath = "C:/Users/Public/rzz/player.rzz";
    private readonly string home = Directory.GetCurrentDirectory();
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly HttpListener server = new HttpListener();
    private readonly Dictionary<string, byte[]> published = new Dictionary<string, byte[]>();
    protected readonly Dictionary<string, string> Settings = new Dictionary<string, string>();

    protected SceneTest()
    {
        Directory.SetCurrentDirectory(folder);
        // Binding port 0 lets the system pick a free port, which is released again so the
        // HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        server.Prefixes.Add(url);
        server.Start();
        Task.Run(Serve);
        // Each address goes under both launchers' field names; FromJsonOverwrite skips names the
        // launcher lacks.
        Settings["versionUrl"] = Settings["Download_Launch_Version"] = url + "version.zip";
        Settings["downloadUrl"] = Settings["Download_new_Launcher"] = url + "build.zip";
        var assets = Zip(("sharedassets0.assets.resS", "assets"));
        // The build holds a script, a zipped dll and one assets zip placed under both data folder
        // names.
        published["build.zip"] = Zip(("VelraRix-Test/RMLauncher.bat", "#!/bin/sh\ntouch \"$0.ran\"\n"),
            ("VelraRix-Test/UnityDll.zip", Zip(("UnityPlayer.dll", "dll"))),
            ("VelraRix-Test/VelraRixProgram_Data/sharedassets0.assets.resS.zip", assets),
            ("VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", assets));
    }

    public void Dispose()
    {
        server.Close();
        Directory.SetCurrentDirectory(home);
        Directory.Delete(folder, true);
    }

    private async Task Serve()
    {
        while (server.IsListening)
        {
            var context = await server.GetContextAsync();
            // The key is the path without its leading slash, so a request for /version.zip finds
            // "version.zip"; anything unpublished gets 404, which the request stub reports as
            // ProtocolError.
            if (published.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out var body))
                await context.Response.OutputStream.WriteAsync(body);
            else
                context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    private static byte[] Zip(params (string name, object content)[] entries)
    {
        var stream = new MemoryStream();
        // leaveOpen keeps the stream usable after disposal, which is when the archive writes its
        // central directory, so ToArray must come after this block.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            foreach (var (name, content) in entries)
            {
                var entry = archive.CreateEntry(name);
                if (name.EndsWith(".bat"))
                    entry.ExternalAttributes = Convert.ToInt32("755", 8) << 16;
                using var writer = entry.Open();
                // A byte array is stored as is, as for a nested zip; any other content must be a
                // string and is stored as UTF-8.
                writer.Write(content as byte[] ?? Encoding.UTF8.GetBytes((string)content));
            }

        return stream.ToArray();
    }

    protected void Publish(string version) => published["version.zip"] = Zip(("VelraRix-main/LauncherVersion.txt", version + "\n"));

    protected void Unpack(string folder) => ZipFile.ExtractToDirectory(new MemoryStream(published["build.zip"]), folder);

    protected static void Save(string version, bool newLauncher = false, string initialPath = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        File.WriteAllText(SavePath, JsonSerializer.Serialize(new {Version_Launcher = version, New_Launcher = newLauncher, Initial_Path = initialPath}));
    }

    // Runs the scene as example/ does, with these buttons typed; returns what the screen showed.
    protected string Run(string launcher, string programFolder, string buttons = "")
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            // Settings is serialized on each call, so values a test sets before Run, as LinkTests
            // does, reach the scene.
            Scene.Run(launcher, programFolder, JsonSerializer.Serialize(Settings), new StringReader(buttons));
        }
        finally
        {
            // Restored even if the scene throws, so later tests print to the real console again.
            Console.SetOut(console);
        }

        return output.ToString();
    }

    protected static bool Started(string script)
    {
        // Waits up to 100 tries of 100 ms, about ten seconds, for the marker that the published
        // script touches next to itself.
        for (var tries = 0; tries < 100 && !File.Exists(script + ".ran"); tries++)
            Thread.Sleep(100);
        return File.Exists(script + ".ran");
    }
}

public class LinkTests : SceneTest
{
    [Theory]
    [InlineData("Launcher")]
    [InlineData("RMLauncher")]
    public void LinkButtonsOpenTheirAddresses(string launcher)
    {
        // Setting names the link buttons read; the seven buttons below are the six links in the
        // same order and then an unknown name.
        string[] links = {"Web_Site", "News_1", "News_2", "Social_1", "Social_2", "Social_3"};
        foreach (var link in links)
            Settings[link] = "https://velrarix.example/" + link;

        var output = Run(launcher, "Program", "WebSite\nNews1\nNews2\nFacebook\nDiscord\nYoutube\nJump\n");

        // Expects all six addresses as consecutive lines in exactly this order.
        Assert.Contains(string.Concat(links.Select(link => "OpenURL: https://velrarix.example/" + link + "\n")), output);
        Assert.Contains("Unknown button: Jump", output);
    }
}
