/*
 * Builds an ffmpeg argument string from the target file's extension and the user's quality
 * settings, then hands the conversion to FfmpegController. Start picks codec options by extension,
 * appends quality flags for the media type and any metadata option, and forwards the controller's
 * completion as ConvertCompleted. StartAsync runs the same path on a thread-pool thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DogaRec.Share;

namespace DogaRec.Common
{
	class VideoConvert
	{
		public event EventHandler ConvertCompleted;
		protected virtual void OnConvertCompleted(EventArgs e)
		{
			this.ConvertCompleted?.Invoke(this, e);
		}

		/// <summary>
		/// Always takes the synchronous Convert path (noSync false) with no library item.
		/// </summary>
		public async Task StartAsync(string filePath, string newFilePath, string mediaType, string metaOption, bool isShowDialog)
		{
			await Task.Run(() =>
			{
				Start(filePath, newFilePath, mediaType, metaOption, isShowDialog);
			});
		}
		/// <summary>
		/// The extension match is exact and case-sensitive, so ".MP4" falls to the default H.264
		/// options. Trace: ".mp4" with VIDEO settings crf 23 and preset fast gives "-vcodec libx264
		/// -threads 0 -crf 23 -preset fast".
		/// </summary>
		public void Start(string filePath, string newFilePath, string mediaType, string metaOption, bool isShowDialog, bool noSync = false, RadioLibraryItem item = null)
		{
			string param = "";
			var ext = Path.GetExtension(newFilePath);
			switch(ext)
			{
					case ".mp4":
					param = "-vcodec libx264 -threads 0";
					param += GetQualityOption(mediaType);
					break;
					// WMV uses a fixed bitrate and gets no quality flags.
					case ".wmv":
					param = "-b 6000k -vcodec wmv2 -acodec wmav2 -ac 2";
					break;
					case ".m4v":
					param = "-vcodec libx264 -acodec aac -threads 0 -strict -2 -profile:v main -level 3.1 -x264-params ref=4 -movflags +faststart";
					param += GetQualityOption(mediaType);
					break;
					case ".mp3":
					param += "-acodec libmp3lame";
					param += GetQualityOption(mediaType);
					break;
					case ".m4a":
					param += "-vn -acodec aac -strict -2";
					param += GetQualityOption(mediaType);
					break;
					case ".wma":
					param = "-vn -acodec wmav2 -ac 2 -f asf";
					param += GetQualityOption(mediaType);
					break;
				default:
					param = "-vcodec libx264 -threads 0";
					param += GetQualityOption(mediaType);
					break;
			}
			// metaOption is concatenated verbatim after the codec and quality options.
			if(!string.IsNullOrEmpty(metaOption))
			{
				param = param + metaOption;
			}

			// A new controller per call, so each conversion raises its own completion event.
			var ffmpeg = new FfmpegController();
			ffmpeg.ExecuteCompleted += Ffmpeg_ExecuteCompleted;

			if(noSync)
			{
				ffmpeg.ConvertNoSync(filePath, newFilePath, param);
			}
			else
			{
				ffmpeg.Convert(filePath, newFilePath, param, isShowDialog);
			}
		}
		private void Ffmpeg_ExecuteCompleted(object sender, EventArgs e)
		{
			OnConvertCompleted(e);
		}

		/// <summary>
		/// Reloads the settings from XML on every call; a load failure is logged and shown, and the
		/// switch still reads that settings object. Each flag starts with a space so it can follow
		/// the codec options, and an unrecognised media type returns an empty string.
		/// </summary>
		private string GetQualityOption(string mediaType)
		{
			string result = "";
			var settings = new ConvertSettings();
			try
			{
				settings.LoadFromXmlFile();
			}
			catch(Exception ex)
			{
				ErrorLogs.Write(ex, "DogaRec.Common.VideoConvert.GetQualityOption");
				ErrorMessage.Show("設定が読み込みませんでした。\n" + ex.Message);
			}

			switch(mediaType)
			{
				case "VIDEO":
					if(!string.IsNullOrEmpty(settings.Instance.VideoCrf))
					{
						result += " -crf " + settings.Instance.VideoCrf;
					}
					if(!string.IsNullOrEmpty(settings.Instance.VideoPreset))
					{
						result += " -preset " + settings.Instance.VideoPreset;
					}
					break;
				case "MUSIC":
					if(!string.IsNullOrEmpty(settings.Instance.MusicAr))
					{
						result += " -ar " + settings.Instance.MusicAr;
					}
					if(!string.IsNullOrEmpty(settings.Instance.MusicAb))
					{
						result += " -ab " + settings.Instance.MusicAb;
					}
					if(!string.IsNullOrEmpty(settings.Instance.MusicAc))
					{
						result += " -ac " + settings.Instance.MusicAc;
					}
					
					break;
				case "RADIO":
					if(!string.IsNullOrEmpty(settings.Instance.RadioAr))
					{
						result += " -ar " + settings.Instance.RadioAr;
					}
					if(!string.IsNullOrEmpty(settings.Instance.RadioAb))
					{
						result += " -ab " + settings.Instance.RadioAb;
					}
					if(!string.IsNullOrEmpty(settings.Instance.RadioAc))
					{
						result += " -ac " + settings.Instance.RadioAc;
					}
					break;
			}

			return result;
		}
	}
}
