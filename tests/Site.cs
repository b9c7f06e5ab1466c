using System.Diagnostics;
using System.Net.Http;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests;

static class Paths
{
    public static readonly string Root = Find(AppContext.BaseDirectory);

    static string Find(string dir) => Directory.Exists(Path.Combine(dir, "calsavia")) ? dir : Find(Path.GetDirectoryName(dir.TrimEnd('/'))!);
}

/// <summary>
/// The web services started with calsavia/start.sh --example on a database of their own, and a session of
/// user jan on device 1 (token "t-main").
/// </summary>
public sealed class Site : IDisposable
{
    const int Port = 18080;
    readonly string db = Path.Combine(Path.GetTempPath(), $"calsavia-test-{Environment.ProcessId}.db");
    readonly Process process;
    readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(120) };
    public readonly string Day = DateTime.Today.AddDays(2).ToString("yyyy-MM-dd");

    public Site()
    {
        File.Delete(db);
        var start = new ProcessStartInfo("bash", $"{Paths.Root}/calsavia/start.sh --example") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["CALSAVIA_PORT"] = Port.ToString();
        start.Environment["CALSAVIA_DB"] = db;
        process = Process.Start(start)!;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        for (int i = 0; ; i++)
        {
            try { if (Post("ws_wydawka", "SYS_CzyLogowanieOk", Session("t-main", "stanowisko", "W1", "Password", "tajne")) == "OK") break; }
            catch (HttpRequestException) when (i < 120) { }
            catch (InvalidOperationException) when (i < 120) { }
            Thread.Sleep(1000);
        }
    }

    public static string[] Session(string g, params string[] args) => new[] { "user", "jan", "g", g, "idurzadzenia", "1" }.Concat(args).ToArray();

    /// <summary>HTTP POST of the fields (name, value, name, value, ...) to a web method; the answered string.</summary>
    public string Post(string service, string method, params string[] fields)
    {
        var form = new FormUrlEncodedContent(fields.Chunk(2).Select(f => new KeyValuePair<string, string>(f[0], f[1])));
        var answer = http.PostAsync($"http://127.0.0.1:{Port}/{service}.asmx/{method}", form).GetAwaiter().GetResult();
        var text = answer.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        if (!answer.IsSuccessStatusCode) throw new InvalidOperationException($"{method}: {(int)answer.StatusCode} {text}");
        return XDocument.Parse(text).Root!.Value;
    }

    /// <summary>ws_wydawka's method in the session t-main.</summary>
    public string W(string method, params string[] args) => Post("ws_wydawka", method, Session("t-main", args));

    public string E(string method, params string[] args) => Post("ws_eodbiorcy", method, Session("t-main", args));

    /// <summary>Reads or writes the stand-in's database directly, as an administrator would.</summary>
    public object? Sql(string sql, params (string, object)[] pars)
    {
        using var c = new SqliteConnection($"Data Source={db};Default Timeout=30");
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in pars) cmd.Parameters.AddWithValue(n, v);
        return cmd.ExecuteScalar();
    }

    /// <summary>Sets a program setting for the length of the returned scope.</summary>
    public IDisposable Setting(string key, string value)
    {
        var old = Sql("select wartosc from Setup_Progr where klucz=@k", ("@k", key));
        Sql("insert or replace into Setup_Progr(klucz,wartosc) values(@k,@v)", ("@k", key), ("@v", value));
        return new Undo(() => Sql(old == null ? "delete from Setup_Progr where klucz=@k" : "update Setup_Progr set wartosc=@v where klucz=@k",
            ("@k", key), ("@v", old ?? "")));
    }

    sealed class Undo(Action undo) : IDisposable { public void Dispose() => undo(); }

    public void Dispose()
    {
        // SIGTERM lets start.sh stop the stand-in, the FastCGI server and nginx itself.
        Process.Start("kill", $"-TERM {process.Id}")!.WaitForExit();
        if (!process.WaitForExit(15000)) process.Kill(true);
        process.WaitForExit();
        File.Delete(db);
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }
