/*
 * Tests EasyWeb's TransportStream against a one-shot server on the loopback address. Queued write,
 * read and close calls report only when Update runs, in order, each with the value passed as its
 * last argument, over plain TCP and over TLS. The verifyer receives the server certificate, while
 * a self-signed one fails the write when no verifyer is set. Resolution gives IPv4 for a name and
 * fails for an empty name or an IPv6 literal, and the pool hands back a returned stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EasyWeb;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Tls;
using Xunit;

public class TransportStreamTests
{
	// Answers one request on 127.0.0.1, over TLS when given a certificate, then closes.
	private sealed class LocalServer : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system pick a free port, which is read back through Port.
		/// </summary>
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		public readonly Task Served;

		public LocalServer(X509Certificate2 certificate = null)
		{
			listener.Start();
			Served = Task.Run(async () =>
			{
				using TcpClient client = await listener.AcceptTcpClientAsync();
				Stream stream = client.GetStream();
				if (certificate != null)
				{
					SslStream ssl = new SslStream(stream);
					await ssl.AuthenticateAsServerAsync(certificate);
					stream = ssl;
				}
				StreamReader reader = new StreamReader(stream);
				string line = await reader.ReadLineAsync();
				// Skips header lines until the blank one that ends the request.
				while (await reader.ReadLineAsync() != "")
				{
				}
				// The reply echoes the request line, so the client can see its own GET came
				// through.
				byte[] response = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\nanswer to " + line);
				await stream.WriteAsync(response);
				if (stream is SslStream secure)
				{
					// Shutting down TLS sends close_notify, so the client's read sees the end of
					// data.
					await secure.ShutdownAsync();
				}
			});
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public void Dispose()
		{
			listener.Stop();
		}
	}

	private sealed class RecordingVerifyer : ICertificateVerifyer
	{
		public X509CertificateStructure[] Given;

		/// <summary>
		/// Accepts any chain and keeps it for the test to compare.
		/// </summary>
		public bool IsValid(X509CertificateStructure[] certs)
		{
			Given = certs;
			return true;
		}
	}

	private static void UpdateUntil(TransportStream stream, Func<bool> finished)
	{
		// Polls up to 500 times, 10 ms apart (about five seconds), calling Update, where the
		// stream delivers queued callbacks. The final assert fails the test if the condition never
		// held.
		for (int i = 0; i < 500 && !finished(); i++)
		{
			Thread.Sleep(10);
			stream.Update();
		}
		Assert.True(finished());
	}

	private static X509Certificate2 SelfSigned(RSA key)
	{
		CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		// The certificate is valid from a day before now to a day after, so only its trust, not
		// its dates, can fail.
		return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
	}

	// Connects to the server and starts the stream on that socket for the given scheme and host.
	private static Socket Connect(TransportStream stream, LocalServer server, string schemeAndHost)
	{
		Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		socket.Connect(IPAddress.Loopback, server.Port);
		stream.Start(socket, new Uri(schemeAndHost + ":" + server.Port + "/"));
		return socket;
	}

	// Writes a GET, reads until the server closes, and closes; returns what was read.
	private static string RoundTrip(string scheme, LocalServer server, TransportStream stream, ICertificateVerifyer verifyer = null)
	{
		using Socket socket = Connect(stream, server, scheme + "://127.0.0.1");
		if (verifyer != null)
		{
			// Puts the recording verifyer into the private field by reflection, after Start.
			typeof(TransportStream).GetField("certificateVerifyer_", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(stream, verifyer);
		}
		List<string> events = new List<string>();
		StringBuilder read = new StringBuilder();
		byte[] request = Encoding.ASCII.GetBytes("GET /page HTTP/1.0\r\n\r\n");
		stream.WriteAsync(request, 0, request.Length, (c, s) => events.Add("written " + s), (c, s) => events.Add("write failed"), null, 1);
		stream.ReadAsync((c, s, data) => read.Append(Encoding.ASCII.GetString(data)), (c, s) => events.Add("read " + s), (c, s) => events.Add("read failed"), null, 2);
		stream.CloseAsync((c, s) => events.Add("closed " + s), (c, s) => events.Add("close failed"), 3);
		// Waits until the server has answered, then checks that nothing arrived yet, because
		// callbacks wait for Update.
		Assert.True(server.Served.Wait(5000));
		Thread.Sleep(100);
		Assert.Empty(events);
		Assert.Equal("", read.ToString());

		UpdateUntil(stream, () => events.Count == 3);
		// The order and tags show each callback firing once for its own call, in queue order.
		Assert.Equal(new[] { "written 1", "read 2", "closed 3" }, events);
		return read.ToString();
	}

	[Fact]
	public void HttpRoundTripDeliversCallbacksOnUpdate()
	{
		TransportStream stream = new TransportStream();
		using LocalServer server = new LocalServer();
		try
		{
			Assert.Equal("HTTP/1.0 200 OK\r\n\r\nanswer to GET /page HTTP/1.0", RoundTrip("http", server, stream));
		}
		finally
		{
			stream.Dispose();
		}
	}

	[Fact]
	public void HttpsRoundTripGivesTheServerCertificateToTheVerifyer()
	{
		using RSA key = RSA.Create(2048);
		using X509Certificate2 certificate = SelfSigned(key);
		RecordingVerifyer verifyer = new RecordingVerifyer();
		TransportStream stream = new TransportStream();
		using LocalServer server = new LocalServer(certificate);
		try
		{
			Assert.Equal("HTTP/1.0 200 OK\r\n\r\nanswer to GET /page HTTP/1.0", RoundTrip("https", server, stream, verifyer));
			// The first certificate given to the verifyer is the server's own, byte for byte.
			Assert.Equal(certificate.RawData, verifyer.Given[0].GetEncoded());
		}
		finally
		{
			stream.Dispose();
		}
	}

	[Fact]
	public void HttpsRefusesACertificateThatNoTrustedRootSigned()
	{
		using RSA key = RSA.Create(2048);
		using X509Certificate2 certificate = SelfSigned(key);
		TransportStream stream = new TransportStream();
		using LocalServer server = new LocalServer(certificate);
		try
		{
			using Socket socket = Connect(stream, server, "https://localhost");
			List<string> events = new List<string>();
			byte[] request = Encoding.ASCII.GetBytes("GET /page HTTP/1.0\r\n\r\n");
			// No verifyer is set here, so the self-signed certificate makes the queued write
			// report failure.
			stream.WriteAsync(request, 0, request.Length, (c, s) => events.Add("written"), (c, s) => events.Add("write failed"), null, null);
			UpdateUntil(stream, () => events.Count == 1);
			Assert.Equal(new[] { "write failed" }, events);
		}
		finally
		{
			stream.Dispose();
		}
	}

	[Fact]
	public void ResolveGivesIPv4AndFailsForEmptyNamesAndIPv6()
	{
		TransportStream stream = new TransportStream();
		try
		{
			Dictionary<string, string> results = new Dictionary<string, string>();
			foreach (string host in new[] { "localhost", "", "::1" })
			{
				// Each host writes its own key, so three entries mean every request got an answer,
				// whether success or failure.
				stream.ResolveAsync(host, (c, s, address) => results[host] = address.AddressFamily.ToString(), (c, s) => results[host] = "failed", null);
			}
			UpdateUntil(stream, () => results.Count == 3);
			Assert.Equal("InterNetwork", results["localhost"]);
			Assert.Equal("failed", results[""]);
			Assert.Equal("failed", results["::1"]);
		}
		finally
		{
			stream.Dispose();
		}
	}

	[Fact]
	public void PoolHandsBackAReturnedStream()
	{
		TransportStream stream = TransportStream.Pool.Get();
		TransportStream.Pool.Return(stream);
		// The next Get returns the very stream that was just returned.
		Assert.Same(stream, TransportStream.Pool.Get());
		stream.Dispose();
	}
}
