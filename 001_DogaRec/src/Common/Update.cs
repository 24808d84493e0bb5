/*
 * Checks for, and installs, a newer release. CheckNewVersion compares this assembly's product
 * version with a remote version text that GetNewVersion fetches once and caches; JumpToUpdate
 * opens the download page instead. ExeUpdate downloads the installer into the temp folder, and its
 * completion handler runs it or shows an error box.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.ComponentModel;

namespace DogaRec.Common
{
	public class Update
	{
		public Uri uriNewVersion = new Uri("https://updates.example/files/dogarec/version.txt");
		public Uri uriUpdateFile = new Uri("https://updates.example/files/dogarec/SetupDogaRec.exe");
		public Uri uriUpdate = new Uri("https://updates.example/dl-dogarec/");
		/// <summary>
		/// GetTempPath ends with a directory separator, so plain concatenation yields a file
		/// directly in the temp folder.
		/// </summary>
		public string pathUpdateFile = Path.GetTempPath() + "SetupDogaRec.exe";

		private string newVersion;

		/// <summary>
		/// Plain string inequality, not an ordering: local "1.2.0" against remote "1.3.0" gives
		/// true, and so does any other difference. Every failure of the fetch yields false.
		/// </summary>
		public async Task<bool> CheckNewVersion()
		{
			// このアプリのバージョン
			var currentVersion = GetVersion();

			try
			{
				// 最新バージョン
				var ver = await GetNewVersion();

				// 新しいアップデートがある場合
				if(currentVersion != ver)
				{
					return true;
				}

				return false;
			}
			catch(HttpRequestException)
			{
				return false;
			}
			catch
			{
				return false;
			}
		}

		public async Task<string> GetNewVersion()
		{
			// Only a successful fetch fills the cache; a failed request throws before the
			// assignment, so the next call tries again.
			if(newVersion == null)
			{
				var httpClient = new HttpClient();
				var res = await httpClient.GetAsync(this.uriNewVersion);
				// An error page is no version; the trailing newline of the file is not part of it.
				res.EnsureSuccessStatusCode();
				this.newVersion = (await res.Content.ReadAsStringAsync()).Trim();
			}
			return this.newVersion;
		}

		/// <summary>
		/// Product version of the running assembly's file, or null after logging when it cannot be
		/// read.
		/// </summary>
		public string GetVersion()
		{
			try
			{
				var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
				return version;
			}
			catch(Exception ex)
			{
				ErrorLogs.Write(ex, "Update.JumpToUpdate");
				return null;
			}
		}

		public void JumpToUpdate()
		{
			try
			{
				Process.Start(this.uriUpdate.ToString());
			}
			catch(Exception ex)
			{
				ErrorLogs.Write(ex, "Update.JumpToUpdate");
			}
		}

		/// <summary>
		/// Returns at once; the download continues in the background and
		/// Client_DownloadFileCompleted runs when it ends.
		/// </summary>
		public void ExeUpdate()
		{
			using(var wc = new WebClient())
			{
				wc.DownloadFileCompleted += Client_DownloadFileCompleted;
				var fi = new FileInfo(this.pathUpdateFile);
				wc.DownloadFileAsync(this.uriUpdateFile, fi.FullName);
			}
		}

		private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			try
			{
				if(File.Exists(this.pathUpdateFile))
				{
					if(e.Error == null)
					{
						Process.Start(this.pathUpdateFile);
					}
					else
					{
						MessageBox.Show(e.Error.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				else
				{
					MessageBox.Show("ダウンロードされたファイルが見つかりまりません。ダウンロードに失敗している可能性や、セキュリティソフトが影響している可能性があります。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch
			{
				MessageBox.Show("インストーラーの実行に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
