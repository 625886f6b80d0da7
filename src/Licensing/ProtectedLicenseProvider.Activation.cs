using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.ServiceModel;
using System.Threading;

namespace Licensing
{
	/// <summary>
	/// The licence server's service, as ChannelFactory reaches it over NetTcp.
	/// </summary>
	[ServiceContract]
	public interface ActivationContract
	{
		[OperationContract]
		byte[] Activate(byte[] request);
	}

	/// <summary>
	/// Talks to the licence server at the address it is given, one request and its reply at a time.
	/// A failure throws to the caller.
	/// </summary>
	internal class LicenseCipher
	{
		private readonly string address;

		internal LicenseCipher(string address)
		{
			this.address = address;
		}

		internal byte[] ActivateBytes(byte[] request)
		{
			return Exchange(request);
		}

		internal byte[] Exchange(byte[] request)
		{
			using (WebClient client = new WebClient())
			{
				return client.UploadData(address, request);
			}
		}
	}

	internal class ActivationState
	{
		internal static readonly ActivationState Current = new ActivationState();
		internal string RequestCode = "";
	}

	internal static class ResourceCache
	{
		internal static byte[] Data = new byte[0];
	}

	internal partial class ProtectedLicenseProvider : LicenseProvider
	{
		internal class LicenseInstance : License
		{
			private readonly string key;

			internal LicenseInstance(ProtectedLicenseProvider provider, string key)
			{
				this.key = key;
			}

			public override string LicenseKey => key;

			public override void Dispose()
			{
			}
		}

		/// <summary>
		/// A licence lent by the server after activation, kept by renewing it.
		/// </summary>
		internal abstract class Lease
		{
			private readonly ulong nonce;
			private readonly byte[] key;
			private readonly Guid id;
			private readonly int slot;
			private readonly LicenseData2 settings;

			protected Lease(ulong nonce, byte[] key, Guid id, int slot, LicenseData2 settings)
			{
				this.nonce = nonce;
				this.key = key;
				this.id = id;
				this.slot = slot;
				this.settings = settings;
			}

			internal string SessionId => id.ToString();

			/// <summary>
			/// Renewal and release requests: [0] kind (1 renew, 2 release), [1..8] nonce, [9..24]
			/// the session Guid, [25..28] the slot the server gave, then the key that was
			/// activated.
			/// </summary>
			protected byte[] Request(byte kind)
			{
				byte[] request = new byte[29 + key.Length];
				request[0] = kind;
				Array.Copy(BitConverter.GetBytes(nonce), 0, request, 1, 8);
				Array.Copy(id.ToByteArray(), 0, request, 9, 16);
				Array.Copy(BitConverter.GetBytes(slot), 0, request, 25, 4);
				Array.Copy(key, 0, request, 29, key.Length);
				return request;
			}

			/// <summary>
			/// Read as the activation replies are: no reply fails the licence, [0] = 1 rejects it.
			/// </summary>
			protected bool Accepted(byte[] reply)
			{
				if (reply == null || reply.Length == 0)
				{
					HandleInvalidLicense(settings);
					return false;
				}
				if (reply[0] == 1)
				{
					HandleExpiredLicense(settings);
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Renews a licence activated over the plain server address, once every interval.
		/// </summary>
		internal class LicenseRefresher : Lease
		{
			internal static LicenseRefresher Current;
			internal Timer RefreshTimer;
			private readonly string server;

			internal LicenseRefresher(ulong nonce, byte[] key, Guid id, int slot, string server, int interval, LicenseData2 settings) : base(nonce, key, id, slot, settings)
			{
				this.server = server;
			}

			internal void Refresh(object state)
			{
				byte[] reply = null;
				try
				{
					reply = new LicenseCipher(server).ActivateBytes(Request(1));
				}
				catch
				{
				}
				if (!Accepted(reply)) StopRefresh();
			}

			internal void StopRefresh()
			{
				if (RefreshTimer != null) RefreshTimer.Dispose();
				RefreshTimer = null;
			}
		}

		/// <summary>
		/// A licence held from the server over NetTcp: renewed by heartbeat, released at exit.
		/// </summary>
		internal class ActivationSession : Lease
		{
			private static readonly Dictionary<string, ActivationSession> sessions = new Dictionary<string, ActivationSession>();
			internal string Endpoint;
			internal NetTcpBinding Binding;
			internal NetworkCredential Credential;
			internal Timer HeartbeatTimer;
			private ActivationContract channel;
			private ChannelFactory<ActivationContract> factory;

			internal ActivationSession(ulong nonce, byte[] key, Guid id, int slot, string endpoint, int interval, LicenseData2 settings, ActivationContract channel, ChannelFactory<ActivationContract> factory) : base(nonce, key, id, slot, settings)
			{
				this.channel = channel;
				this.factory = factory;
				Endpoint = endpoint;
			}

			internal static void Register(string sessionId, ActivationSession session)
			{
				lock (sessions) sessions[sessionId] = session;
			}

			internal static void StopAll()
			{
				foreach (ActivationSession session in Snapshot()) session.Stop();
			}

			/// <summary>
			/// Tells the server that each session is released; when closing, the sessions stop too.
			/// </summary>
			internal static void NotifyAll(bool closing)
			{
				foreach (ActivationSession session in Snapshot())
				{
					try
					{
						session.channel.Activate(session.Request(2));
					}
					catch
					{
					}
					if (closing) session.Stop();
				}
			}

			/// <summary>
			/// A faulted channel is opened again, once, to the same endpoint.
			/// </summary>
			internal void SendHeartbeat(object state)
			{
				byte[] reply = null;
				try
				{
					try
					{
						reply = channel.Activate(Request(1));
					}
					catch (CommunicationException)
					{
						factory.Abort();
						factory = new ChannelFactory<ActivationContract>(Binding, new EndpointAddress(Endpoint));
						if (Credential != null) factory.Credentials.Windows.ClientCredential = Credential;
						channel = factory.CreateChannel();
						reply = channel.Activate(Request(1));
					}
				}
				catch
				{
				}
				if (!Accepted(reply)) Stop();
			}

			private static List<ActivationSession> Snapshot()
			{
				lock (sessions) return new List<ActivationSession>(sessions.Values);
			}

			private void Stop()
			{
				if (HeartbeatTimer != null) HeartbeatTimer.Dispose();
				HeartbeatTimer = null;
				lock (sessions) sessions.Remove(SessionId);
				factory.Abort();
			}
		}

		internal class TimerHost
		{
			/// <summary>
			/// Kept here so that the timer is not collected while it runs.
			/// </summary>
			internal static Timer ReminderTimer;

			/// <summary>
			/// The process outlived the refusal that should have ended it, so it is ended again.
			/// </summary>
			internal void RemindRestart(object state)
			{
				try
				{
					TerminateProcess(GetCurrentProcess(), 1);
				}
				catch
				{
				}
			}
		}

		internal static class TrialTimer
		{
			internal static Timer ExpiryTimer;

			/// <summary>
			/// Once a check has been asked for after stored keys were adopted, the keys are rebuilt
			/// and saved in the background, and the timer ends.
			/// </summary>
			internal static void OnTimerElapsed(object state)
			{
				if (!isPending) return;
				isPending = false;
				ExpiryTimer.Dispose();
				BackgroundWorker worker = new BackgroundWorker();
				worker.DoWork += new DoWorkEventHandler(OnBackgroundWork);
				worker.RunWorkerAsync();
			}
		}
	}
}
