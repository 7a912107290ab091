/*
 * Starts ./start with the chosen port in PORT and polls Default.aspx until it answers OK. It gives
 * up when the process ends or three minutes pass, and then throws with everything the process
 * printed. Dispose sends SIGTERM and kills the whole process tree if it has not ended in time.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

// Starts the site with ./start on a free loopback port and ends it when the tests are done.
public sealed class Site : IDisposable
{
    public readonly Uri Address;
    readonly Process start;
    readonly StringBuilder log = new StringBuilder();

    public Site()
    {
        string root = AppContext.BaseDirectory;
        // Walks up from the test output folder, one directory at a time, to the first one that
        // holds start.
        while (!File.Exists(Path.Combine(root, "start")))
            root = Path.GetDirectoryName(root);
        int port = FreePort();
        Address = new Uri($"http://127.0.0.1:{port}/");

        var info = new ProcessStartInfo(Path.Combine(root, "start"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.Environment["PORT"] = port.ToString();
        start = Process.Start(info);
        // Output and error events come on separate threads, so both append under the same lock.
        start.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        start.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        start.BeginOutputReadLine();
        start.BeginErrorReadLine();

        using var http = new HttpClient();
        var until = DateTime.Now.AddMinutes(3);
        while (true)
        {
            try
            {
                if (http.GetAsync(new Uri(Address, "Default.aspx")).Result.StatusCode == HttpStatusCode.OK)
                    return;
            }
            catch (AggregateException) { }
            if (start.HasExited || DateTime.Now > until)
            {
                // Ends the process before throwing, so a failed start does not leave it running.
                Dispose();
                lock (log) throw new Exception("./start did not serve the page:\n" + log);
            }
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// Asks the system for a free loopback port and checks that the port after it can be bound too.
    /// If it can't, another port is tried. Both listeners are closed before the return, so the pair
    /// is only known to be free at that moment.
    /// </summary>
    static int FreePort()
    {
        while (true)
        {
            var first = new TcpListener(IPAddress.Loopback, 0);
            first.Start();
            int port = ((IPEndPoint)first.LocalEndpoint).Port;
            try
            {
                // ./start puts the FastCGI server on the next port
                var next = new TcpListener(IPAddress.Loopback, port + 1);
                next.Start();
                next.Stop();
                return port;
            }
            catch (SocketException) { }
            finally { first.Stop(); }
        }
    }

    [DllImport("libc")]
    static extern int kill(int pid, int signal);

    public void Dispose()
    {
        // SIGTERM: ./start ends nginx and the FastCGI server that it started
        if (!start.HasExited)
            kill(start.Id, 15);
        // Waits up to 20 seconds, then kills start and every process below it.
        if (!start.WaitForExit(20000))
            start.Kill(true);
    }
}
