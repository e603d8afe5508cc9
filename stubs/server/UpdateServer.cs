// Stand-in for the update server (http://updates.example/...), which can't be had here. It serves a
// folder on a loopback port for any host name: the program reaches it through its http_proxy setting,
// so a request's path (/cache/Config/ExpressCacheLista.xml) is looked up under the folder. Files go out
// in small pieces, at a slow line's pace, so that a download's progress can be seen and cancelled.
// Start: mono UpdateServer.exe FOLDER PORT
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class UpdateServer : IDisposable
{
    private readonly TcpListener listener;
    private readonly string folder;

    public UpdateServer(string folder, int port)
    {
        this.folder = folder;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(serve) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        listener.Stop();
    }

    private void serve()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(delegate { answer(client); });
            }
        }
        catch (SocketException)
        {
            // Dispose() ends the wait for the next request.
        }
    }

    private void answer(TcpClient client)
    {
        try
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream);
                // GET http://updates.example/cache/Config/ExpressCacheLista.xml HTTP/1.1
                string target = reader.ReadLine().Split(' ')[1];
                while (!String.IsNullOrEmpty(reader.ReadLine())) { }
                string path = Path.Combine(folder, new Uri(new Uri("http://localhost"), target).AbsolutePath.TrimStart('/'));
                Console.WriteLine("GET " + target);
                byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : null;
                string head = data == null ? "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n"
                    : "HTTP/1.0 200 OK\r\nContent-Length: " + data.Length + "\r\n\r\n";
                stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
                for (int sent = 0; data != null && sent < data.Length; sent += 1024)
                {
                    stream.Write(data, sent, Math.Min(1024, data.Length - sent));
                    Thread.Sleep(250);
                }
            }
        }
        catch (Exception e)
        {
            // The program's connection check hangs up once it has the answer's headers.
            Console.WriteLine(e.Message);
        }
    }

    public static void Main(string[] args)
    {
        new UpdateServer(args[0], int.Parse(args[1]));
        Console.WriteLine("Serving " + args[0] + " on 127.0.0.1:" + args[1]);
        Thread.Sleep(Timeout.Infinite);
    }
}
