// Stand-in for SQL Server: listens on 127.0.0.1 on the port in settings.json and serves each
// SqlClient connection with a TdsSession that hands its statements to MariaDB.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace SqlServerStandIn;

public class Settings
{
    public int Port { get; set; }
    public string MariaDb { get; set; }
}

public static class Program
{
    public static async Task Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json");
        Settings settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(path));
        TcpListener listener = new TcpListener(IPAddress.Loopback, settings.Port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{settings.Port}");
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => new TdsSession(client, settings.MariaDb).RunAsync());
        }
    }
}
