/*
 * Talks to a remote exam service over JSON HTTP: it logs in with a hashed device id and the
 * installed build, keeps the session alive with a heartbeat timer, and reads announcements,
 * history and papers. It also starts attempts and submits their scores. Each submission is first
 * stored encrypted for the current Windows user in a per-account pending folder and is deleted
 * only once the server returns marks; files still there are retried at the next login. Papers
 * joins the exam papers from login with practice papers refreshed through PracticeCache, falling
 * back to cached ones when a refresh fails. Login must come first, and Dispose stops the timer and
 * logs out at most once per instance.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Linq;
using System.Web.Script.Serialization;

internal sealed class OnlineExam : IDisposable {
	static readonly string LocalData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Practice2027");
	static readonly string Endpoint = Environment.GetEnvironmentVariable("JNGK_EXAM_ENDPOINT") ?? "https://exam-service.example/jngk/api/client/";
	static JavaScriptSerializer Serializer() { return new JavaScriptSerializer { MaxJsonLength = 8 * 1024 * 1024 }; }
	/// <summary>
	/// token is the bearer returned by login; pending is the account's folder of encrypted
	/// submissions still waiting for upload.
	/// </summary>
	readonly string token, pending;
	readonly PracticeCache practice = new PracticeCache(Path.Combine(LocalData, "题库缓存"));
	internal Announcement[] Announcements { get; private set; }
	internal PracticePaper[] Papers { get; private set; }
	/// <summary>
	/// Exam papers from login, kept apart from Papers so each practice refresh can put them back in
	/// front of the new practice list.
	/// </summary>
	PracticePaper[] exams;
	public int ExamId;
	public string AttemptId;
	public int Seconds;
	Timer heartbeat;
	/// <summary>
	/// Set to 1 while a heartbeat request runs, so a tick that fires during a slow request is
	/// skipped.
	/// </summary>
	int heartbeatBusy;
	class RemotePaper {
		public int id { get; set; }
		public string title { get; set; }
		public int count { get; set; }
		public int total { get; set; }
		public int minutes { get; set; }
	}
	class LoginResult {
		public string token { get; set; }
		public RemotePaper[] papers { get; set; }
		public Announcement[] notices { get; set; }
	}
	internal sealed class Announcement {
		public int id { get; set; }
		public string title { get; set; }
		public string body { get; set; }
		public long updated { get; set; }
		/// <summary>
		/// For example id 7 with updated 1234 gives "7:1234", so an edited notice gets a new key.
		/// </summary>
		internal string Key { get { return id + ":" + updated; } }
	}
	class Started {
		public string id { get; set; }
		public int seconds { get; set; }
		public string json { get; set; }
		public string title { get; set; }
	}
	class Result { public MarkItem[][] marks { get; set; } }
	class Failure { public string error { get; set; } }
	class AnnouncementList { public Announcement[] notices { get; set; } }
	class RecordList { public PracticeRecord[] records { get; set; } }

	/// <summary>
	/// The account is hashed with SHA-256 into 64 uppercase hex characters, so the pending folder
	/// name never contains the account text.
	/// </summary>
	OnlineExam(string account, string bearer) {
		token = bearer;
		using (SHA256 sha = SHA256.Create()) {
			string identity = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(account))).Replace("-", "");
			pending = Path.Combine(LocalData, "待同步成绩", identity);
		}
	}

	static string Post(string route, string payload, string bearer, int timeout = 12000) {
		string text = null;
		Request(route, payload, bearer, timeout, s => { using (StreamReader reader = new StreamReader(s, Encoding.UTF8)) text = reader.ReadToEnd(); });
		return text;
	}

	/// <summary>
	/// A null payload sends GET and any other payload sends POST. Every failure becomes an
	/// IOException with the WebException as its inner exception, which RefreshPractice reads for
	/// the status code.
	/// </summary>
	static void Request(string route, string payload, string bearer, int timeout, Action<Stream> read) {
		// Tls12 is OR-ed into the process-wide setting, so protocols that are already enabled stay
		// enabled.
		ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
		HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Endpoint + route);
		request.Method = payload == null ? "GET" : "POST";
		request.ContentType = "application/json";
		request.Timeout = timeout;
		request.ReadWriteTimeout = timeout;
		// Redirects are not followed, so a redirect response is not followed to another address.
		request.AllowAutoRedirect = false;
		if (bearer != null) request.Headers[HttpRequestHeader.Authorization] = "Bearer " + bearer;
		if (route.StartsWith("practice/", StringComparison.Ordinal)) request.Headers["X-Practice-Format"] = "5";
		try {
			if (payload != null) {
				byte[] data = Encoding.UTF8.GetBytes(payload);
				using (Stream stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
			}
			using (WebResponse response = request.GetResponse()) using (Stream responseStream = response.GetResponseStream()) read(responseStream);
		} catch (WebException error) {
			HttpWebResponse failedResponse = error.Response as HttpWebResponse;
			// On the login route, status 426 raises ClientUpdate.RequiredException instead of the
			// usual IOException.
			if (route == "login" && failedResponse != null && failedResponse.StatusCode == HttpStatusCode.UpgradeRequired) {
				failedResponse.Dispose();
				throw new ClientUpdate.RequiredException();
			}
			string description = "连接考务管理端失败，请检查网络。";
			// The error body is read as {"error": …}; if it cannot be parsed, the generic message
			// stays.
			// Only the body stream is closed, so callers can still read the response's status.
			if (error.Response != null) using (StreamReader reader = new StreamReader(error.Response.GetResponseStream())) {
				try {
					Failure problem = Serializer().Deserialize<Failure>(reader.ReadToEnd());
					if (problem != null && !string.IsNullOrEmpty(problem.error)) description = problem.error;
				} catch (ArgumentException) {
				} catch (InvalidOperationException) {
				}
			}
			throw new IOException(description, error);
		}
	}

	/// <summary>
	/// Returns true on the first call or when the CatalogKey sequence of Papers changed, in order.
	/// On failure Papers is still reassigned before the exception leaves.
	/// </summary>
	internal bool RefreshPractice() {
		PracticePaper[] previous = Papers;
		try {
			PracticePaper[] official = practice.Refresh(
				revision => Post("practice/catalog", Serializer().Serialize(new { revision }), token, 5000),
				(route, destination) => Request(route, "{}", token, 15000, source => {
					byte[] buffer = new byte[65536];
					int n;
					while ((n = source.Read(buffer, 0, buffer.Length)) != 0) {
						// The check runs before writing, so a package that would pass 64 MiB
						// (67,108,864 bytes) is stopped with InvalidDataException and nothing past
						// the limit is written.
						if (destination.Position + n > 64L * 1024 * 1024) throw new InvalidDataException("试卷包超过大小限制。");
						destination.Write(buffer, 0, n);
					}
				}));
			Papers = exams.Concat(official).ToArray();
		} catch (InvalidDataException error) {
			Papers = exams.Concat(practice.ReadAvailable()).ToArray();
			throw new IOException(error.Message, error);
		} catch (IOException error) {
			WebException cause = error.InnerException as WebException;
			HttpWebResponse refusal = cause == null ? null : cause.Response as HttpWebResponse;
			// A 401 or 403 shows only the exam papers; any other failure also shows the practice
			// papers that are still cached.
			Papers = refusal != null && (refusal.StatusCode == HttpStatusCode.Unauthorized || refusal.StatusCode == HttpStatusCode.Forbidden) ? exams : exams.Concat(practice.ReadAvailable()).ToArray();
			throw;
		} catch (UnauthorizedAccessException error) {
			Papers = exams;
			throw new IOException("题库缓存无法写入，请检查当前 Windows 账户的文件权限。", error);
		}
		return previous == null || !Papers.Select(p => p.CatalogKey).SequenceEqual(previous.Select(p => p.CatalogKey));
	}

	/// <summary>
	/// MachineGuid is read through the 64-bit registry view, trimmed, lowercased and prefixed
	/// before hashing, so the same machine always yields the same lowercase hex id.
	/// </summary>
	static string DeviceId() {
		using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
		using (RegistryKey key = root.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography")) {
			string guid = key == null ? null : key.GetValue("MachineGuid") as string;
			if (string.IsNullOrWhiteSpace(guid)) throw new IOException("无法识别此 Windows 设备。");
			using (SHA256 sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes("skill-exam:" + guid.Trim().ToLowerInvariant()))).Replace("-", "").ToLowerInvariant();
		}
	}

	public static OnlineExam Login(string account, string password) {
		JavaScriptSerializer serializer = Serializer();
		string body = serializer.Serialize(new { account, password, device = DeviceId(), build = ClientUpdate.InstalledBuild() });
		LoginResult result = serializer.Deserialize<LoginResult>(Post("login", body, null));
		if (result == null || string.IsNullOrWhiteSpace(result.token)) throw new IOException("考务管理端未确认登录。");
		OnlineExam access = new OnlineExam(account, result.token);
		try {
			// Pending files from earlier sessions are uploaded with this new token before the
			// session is handed out.
			if (Directory.Exists(access.pending)) {
				string[] leftovers = Directory.GetFiles(access.pending, "*.dat");
				// A refused upload keeps its file for the next login and does not stop this one.
				int uploaded = 0;
				foreach (string path in leftovers) try { access.Upload(path); uploaded++; } catch (IOException) {}
				if (uploaded > 0) {
					// After at least one upload succeeds, login runs again so the papers and
					// notices are fetched after those uploads. The first token is then logged out.
					result = serializer.Deserialize<LoginResult>(Post("login", body, null));
					if (result == null || string.IsNullOrWhiteSpace(result.token)) throw new IOException("考务管理端未确认登录。");
					access.LogOut();
					access = new OnlineExam(account, result.token);
				}
			}
			access.Announcements = result.notices ?? new Announcement[0];
			// Each paper gets its own instance sharing the token, with ExamId and minutes
			// converted to seconds, such as 90 to 5400. These instances have no heartbeat timer.
			access.exams = (result.papers ?? new RemotePaper[0]).Select(r => new PracticePaper(r.title, r.count, r.total, new OnlineExam(account, result.token) { ExamId = r.id, Seconds = r.minutes * 60 })).ToArray();
			access.Papers = access.exams;
			// The first heartbeat fires 30 seconds after login and then every 30 seconds.
			access.heartbeat = new Timer(access.Heartbeat, null, 30000, 30000);
			// A failed practice refresh does not fail the login; Papers keeps whatever the
			// refresh's catch block assigned.
			try { access.RefreshPractice(); } catch (IOException) {}
			return access;
		} catch {
			if (access.heartbeat != null) access.heartbeat.Dispose();
			access.LogOut();
			throw;
		}
	}

	void Heartbeat(object state) {
		// Exchange returns the previous flag, so only a tick that finds 0 sends a request.
		if (Interlocked.Exchange(ref heartbeatBusy, 1) != 0) return;
		try {
			Post("heartbeat", "{}", token, 4000);
		} catch (IOException) {
		} finally {
			Interlocked.Exchange(ref heartbeatBusy, 0);
		}
	}

	void LogOut() {
		try {
			Post("logout", "{}", token, 3000);
		} catch (IOException) {
		}
	}

	public void Dispose() {
		// Taking the timer out atomically makes a second Dispose return early. Instances without a
		// timer return here without logging out.
		Timer timer = Interlocked.Exchange(ref heartbeat, null);
		if (timer == null) return;
		timer.Dispose();
		LogOut();
	}

	internal static Announcement[] GetAnnouncements() {
		AnnouncementList list = Serializer().Deserialize<AnnouncementList>(Post("announcements", null, null, 5000));
		return list.notices ?? new Announcement[0];
	}

	internal PracticeRecord[] GetHistory() {
		RecordList list = Serializer().Deserialize<RecordList>(Post("history", "{}", token, 5000));
		return list.records ?? new PracticeRecord[0];
	}

	/// <summary>
	/// Stores AttemptId and Seconds on this instance; Submit names its pending file after
	/// AttemptId, so Start must run first.
	/// </summary>
	public PracticePaper Start() {
		JavaScriptSerializer serializer = Serializer();
		Started started = serializer.Deserialize<Started>(Post("start", serializer.Serialize(new { exam = ExamId, referenceTasks = 4 }), token));
		AttemptId = started.id;
		Seconds = started.seconds;
		return new PracticePaper(started.json, started.title, serializer, this);
	}

	MarkItem[][] Upload(string path) {
		byte[] cipher = File.ReadAllBytes(path);
		byte[] plain = ProtectedData.Unprotect(cipher, null, DataProtectionScope.CurrentUser);
		Result result = Serializer().Deserialize<Result>(Post("submit", Encoding.UTF8.GetString(plain), token));
		if (result == null || result.marks == null) throw new IOException("服务端未确认成绩明细。");
		File.Delete(path);
		return result.marks;
	}

	/// <summary>
	/// Returns the server's marks, or null when the upload fails with IOException, in which case
	/// the encrypted file stays for the next login.
	/// </summary>
	public MarkItem[][] Submit(Question[] questions, string[][] answers, MarkItem[][] marks) {
		Directory.CreateDirectory(pending);
		string path = Path.Combine(pending, AttemptId + ".dat");
		// Only choice and settings answers are sent; other questions send an empty array. answers
		// is read by the same index as questions.
		string[][] objective = questions.Select((q, i) => q.type == "choice" || q.type == "settings" ? answers[i] : new string[0]).ToArray();
		// Only the earned score of each mark item is sent, keeping the same row and item order as
		// marks.
		string text = Serializer().Serialize(new { id = AttemptId, answers = objective, marks = marks.Select(row => row.Select(m => new { score = m.earned }).ToArray()).ToArray() });
		// The text goes to a uniquely named temporary file and is then moved or swapped onto path,
		// so path never holds a half-written file. The finally block removes the temporary file if
		// the move did not happen.
		string temporary = path + "." + Guid.NewGuid().ToString("N");
		try {
			File.WriteAllBytes(temporary, ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
			if (File.Exists(path))
				File.Replace(temporary, path, null);
			else
				File.Move(temporary, path);
		} finally {
			if (File.Exists(temporary)) File.Delete(temporary);
		}
		MarkItem[][] result = null;
		try {
			result = Upload(path);
		} catch (IOException) {
		}
		return result;
	}
}

/// <summary>
/// Escape calls Cancel and consumes the key, while every other key goes to the base handling.
/// Cancel is called without a null check, so it must be assigned before Escape reaches the panel.
/// </summary>
internal sealed class QualemexDateOverlay : System.Windows.Forms.Panel {
	public Action Cancel;
	protected override bool ProcessCmdKey(ref System.Windows.Forms.Message message, System.Windows.Forms.Keys keyData) {
		if (keyData != System.Windows.Forms.Keys.Escape) return base.ProcessCmdKey(ref message, keyData);
		Cancel();
		return true;
	}
}
