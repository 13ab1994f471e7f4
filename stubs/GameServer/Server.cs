/*
 * Stand-in for the game's server: HTTP on loopback (System.Net.HttpListener), answering the client's
 * requests from a data folder. data/server.json describes what it publishes; every folder under
 * data/packages/ is published as the zip packages/<folder>.zip (entries deflated and encrypted with
 * the same password placeholder the client uses). Requests and answers are the protobuf classes of
 * the client's scripts, encrypted with XXTEA as HttpBehaviour does; errors go back as the HTTP
 * status carrying the game's error code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using ProtoBuf;
using Xxtea;

namespace GameServer
{
	public class Server
	{
		class Package
		{
			public string version;
			public string package;
		}

		class Store
		{
			public string version;
			public string url;
		}

		class Data
		{
			public string notice;
			public string activity;
			public bool isTest;
			public Dictionary<string, string> accounts = new Dictionary<string, string>();
			public List<ZoneStatus> zones = new List<ZoneStatus>();
			public Store store;
			public Package main;
			public Package back;
			public List<string> resources = new List<string>();
		}

		class Account
		{
			public string password;
			public string playerId;
		}

		class ErrorCode : Exception
		{
			public int code;

			public ErrorCode(int code, string reason) : base(reason)
			{
				this.code = code;
			}
		}

		readonly Data data;
		readonly Dictionary<string, byte[]> packages = new Dictionary<string, byte[]>();
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		readonly Dictionary<string, byte[]> sessions = new Dictionary<string, byte[]>(); // base64 of the session's IV -> the client's key
		HttpListener listener;

		public int Port { get; private set; }

		public Server(string dataDir)
		{
			data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(dataDir, "server.json")), new JsonSerializerOptions { IncludeFields = true });
			foreach (KeyValuePair<string, string> a in data.accounts)
				AddAccount(a.Key, a.Value);
			string dir = Path.Combine(dataDir, "packages");
			if (Directory.Exists(dir))
				foreach (string folder in Directory.GetDirectories(dir))
					packages[Path.GetFileName(folder)] = Zip(folder);
		}

		/// <summary>Listens on http://localhost:port/; port 0 takes a free port (see Port).</summary>
		public void Start(int port)
		{
			if (port == 0)
			{
				System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener = new HttpListener();
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			new Thread(Loop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Loop()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}
				Handle(context);
			}
		}

		void Handle(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			try
			{
				try
				{
					byte[] answer = Answer(context.Request);
					response.ContentType = "application/octet-stream";
					response.ContentLength64 = answer.Length;
					response.OutputStream.Write(answer, 0, answer.Length);
				}
				catch (ErrorCode e)
				{
					response.StatusCode = e.code;
					response.StatusDescription = e.Message;
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					response.StatusCode = 923;
					response.StatusDescription = "Unknown Error";
				}
				Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> " + response.StatusCode);
				response.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message); // the client went away
			}
		}

		byte[] Answer(HttpListenerRequest request)
		{
			string path = request.Url.AbsolutePath;
			string host = request.Headers["Host"];
			int at = path.LastIndexOf("packages/");
			if (at >= 0 && path.EndsWith(".zip"))
			{
				byte[] zip;
				if (!packages.TryGetValue(path.Substring(at + 9, path.Length - at - 13), out zip))
					throw new ErrorCode(922, "Invalid URL");
				return zip;
			}

			byte[] body;
			using (MemoryStream ms = new MemoryStream())
			{
				request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			if (path.EndsWith("firstConnect"))
				return FirstConnect(body);

			byte[] key;
			if (body.Length < 16 || !sessions.TryGetValue(Convert.ToBase64String(body, body.Length - 16, 16), out key))
				throw new ErrorCode(921, "Session Expired");
			byte[] payload = body.Take(body.Length - 16).ToArray();
			if (path.EndsWith("/login"))
				return Encode(Login(Decode<UserLoginRequest>(payload, key), request.Url.Host), key);
			if (path.EndsWith("update/checkDownload"))
				return Encode(CheckDownload(Decode<CheckDownloadReq>(payload, key), host), key);
			if (path.EndsWith("update/checkDownloadBack"))
				return Encode(CheckDownloadBack(Decode<CheckDownloadBackReq>(payload, key), host), key);
			if (path.EndsWith("update/checkResource"))
				return Encode(CheckResource(host), key);
			throw new ErrorCode(922, "Invalid URL");
		}

		byte[] FirstConnect(byte[] body)
		{
			MD5 md5 = MD5.Create();
			byte[] defKey = md5.ComputeHash(Encoding.UTF8.GetBytes("DEFAULT_KEY_PLACEHOLDER"));
			LoginRequest login = Decode<LoginRequest>(body.Take(body.Length - 16).ToArray(), defKey);
			byte[] cert = md5.ComputeHash(Encoding.UTF8.GetBytes(login.uniqueIdentifier + "CERT_SALT_PLACEHOLDER").Concat(login.randomBytes).ToArray());
			byte[] raw = XXTEA.Decrypt(login.encodeBytes, cert);
			LoginRequestEncode encode = raw == null ? default(LoginRequestEncode) : Serializer.Deserialize<LoginRequestEncode>(new MemoryStream(raw));
			if (encode.certificate == null || !encode.certificate.SequenceEqual(cert))
				throw new ErrorCode(901, "Client Login Error");

			sessions[Convert.ToBase64String(login.randomBytes)] = encode.randomBytes;
			LoginResponse response = new LoginResponse();
			response.sessionId = Guid.NewGuid().ToString();
			response.randomBytes = login.randomBytes;
			response.config = new ConnectServer { notice = data.notice, activity = data.activity, isTest = data.isTest };
			return Encode(response, encode.randomBytes);
		}

		// An unknown account is registered with the password it logs in with.
		UserLoginResponse Login(UserLoginRequest request, string host)
		{
			string pwd = Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(request.pwd)));
			Account account;
			if (!accounts.TryGetValue(request.usr, out account))
				account = AddAccount(request.usr, pwd);
			if (account.password != pwd)
				throw new ErrorCode(933, "Wrong Password");
			return new UserLoginResponse { zones = data.zones, playerId = account.playerId, ip = host };
		}

		Account AddAccount(string usr, string pwd)
		{
			Account account = new Account { password = pwd, playerId = (10001 + accounts.Count).ToString() };
			accounts[usr] = account;
			return account;
		}

		CheckDownloadResp CheckDownload(CheckDownloadReq request, string host)
		{
			global::Version client = new global::Version(request.majorVersion, request.subVersion, request.macroVersion);
			global::Version back = new global::Version(request.backMajorVersion, request.backSubVersion, request.backMacroVersion);
			global::Version main = ParseVersion(data.main.version);
			CheckDownloadResp response = new CheckDownloadResp();
			response.mainVersion = main.mainVersion;
			response.subVersion = main.subVersion;
			response.macroVersion = main.macroVersion;
			response.url = string.Empty;
			if (data.store != null && ParseVersion(data.store.version).mainVersion > client.mainVersion)
			{
				response.updateType = 1; // store
				response.url = data.store.url;
			}
			else if (!main.isGreaterThan(client))
				response.updateType = 0; // up to date
			else if (!main.isGreaterThan(back) && !back.isGreaterThan(main))
				response.updateType = 3; // the back copy is the newest package
			else
			{
				response.updateType = back.isGreaterThan(client) && main.isGreaterThan(back) ? 4 : 2; // mix : server
				response.url = PackageUrl(host, data.main.package);
				response.size = packages[data.main.package].Length;
			}
			return response;
		}

		CheckDownloadBackResp CheckDownloadBack(CheckDownloadBackReq request, string host)
		{
			CheckDownloadBackResp response = new CheckDownloadBackResp();
			response.url = string.Empty;
			if (data.back != null)
			{
				global::Version back = ParseVersion(data.back.version);
				response.update = back.isGreaterThan(new global::Version(request.majorVersion, request.subVersion, request.macroVersion));
				response.majorVersion = back.mainVersion;
				response.subVersion = back.subVersion;
				response.macroVersion = back.macroVersion;
				response.url = PackageUrl(host, data.back.package);
				response.size = packages[data.back.package].Length;
			}
			return response;
		}

		CheckResourceResp CheckResource(string host)
		{
			global::Version main = ParseVersion(data.main.version);
			CheckResourceResp response = new CheckResourceResp();
			response.majorVersion = main.mainVersion;
			response.subVersion = main.subVersion;
			response.macroVersion = main.macroVersion;
			foreach (string name in data.resources)
			{
				int size = packages[name].Length;
				response.files.Add(new DownloadFileItem { url = PackageUrl(host, name), fileName = name });
				response.size += size;
				response.fileSize = Math.Max(response.fileSize, size);
			}
			response.count = response.files.Count;
			return response;
		}

		static string PackageUrl(string host, string name)
		{
			return "http://" + host + "/packages/" + name + ".zip";
		}

		static global::Version ParseVersion(string text)
		{
			int[] parts = text.Split('.').Select(int.Parse).ToArray();
			return new global::Version(parts[0], parts[1], parts[2]);
		}

		static T Decode<T>(byte[] data, byte[] key)
		{
			byte[] raw = XXTEA.Decrypt(data, key);
			if (raw == null)
				throw new ErrorCode(908, "Wrong PB");
			return Serializer.Deserialize<T>(new MemoryStream(raw));
		}

		static byte[] Encode<T>(T message, byte[] key)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				Serializer.Serialize(ms, message);
				return XXTEA.Encrypt(ms.ToArray(), key);
			}
		}

		static byte[] Zip(string folder)
		{
			MemoryStream ms = new MemoryStream();
			using (ZipOutputStream zip = new ZipOutputStream(ms))
			{
				zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
				string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					zip.PutNextEntry(new ZipEntry(Path.GetRelativePath(folder, file).Replace('\\', '/')) { CompressionMethod = CompressionMethod.Deflated });
					byte[] bytes = File.ReadAllBytes(file);
					zip.Write(bytes, 0, bytes.Length);
				}
			}
			return ms.ToArray();
		}
	}
}
