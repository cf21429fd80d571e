// Stand-in for BouncyCastle's old TLS client API (Org.BouncyCastle.Crypto.Tls: TlsProtocolHandler,
// ICertificateVerifyer), which no served version holds: it hands on to BouncyCastle.Cryptography's
// TlsClientProtocol in blocking mode with a DefaultTlsClient.
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tls;
using Org.BouncyCastle.Tls.Crypto.Impl.BC;

namespace Org.BouncyCastle.Crypto.Tls
{
	public interface ICertificateVerifyer
	{
		bool IsValid(X509CertificateStructure[] certs);
	}

	public class TlsProtocolHandler
	{
		private readonly TlsClientProtocol protocol;

		public TlsProtocolHandler(Stream stream)
		{
			protocol = new TlsClientProtocol(stream);
		}

		public Stream Stream
		{
			get { return protocol.Stream; }
		}

		public void Connect(ICertificateVerifyer verifyer)
		{
			protocol.Connect(new Client(verifyer));
		}

		public void Close()
		{
			protocol.Close();
		}

		private class Client : DefaultTlsClient
		{
			private readonly ICertificateVerifyer verifyer;

			public Client(ICertificateVerifyer verifyer) : base(new BcTlsCrypto(new SecureRandom()))
			{
				this.verifyer = verifyer;
			}

			// The end of the connection ends the data, as many servers close without close_notify.
			public override bool RequiresCloseNotify()
			{
				return false;
			}

			public override TlsAuthentication GetAuthentication()
			{
				return new Authentication(verifyer);
			}
		}

		// Gives the server's certificate chain to the verifyer, and refuses the handshake when it answers false.
		private class Authentication : TlsAuthentication
		{
			private readonly ICertificateVerifyer verifyer;

			public Authentication(ICertificateVerifyer verifyer)
			{
				this.verifyer = verifyer;
			}

			public void NotifyServerCertificate(TlsServerCertificate serverCertificate)
			{
				X509CertificateStructure[] chain = serverCertificate.Certificate.GetCertificateList()
					.Select(c => X509CertificateStructure.GetInstance(c.GetEncoded())).ToArray();
				if (!verifyer.IsValid(chain))
				{
					throw new TlsFatalAlert(AlertDescription.bad_certificate);
				}
			}

			public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
			{
				return null;
			}
		}
	}
}
