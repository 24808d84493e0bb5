/*
 * Runs the bundled ffprobe executable and reads its JSON output. GetInfo lists a file's streams,
 * and GetDuration returns the container duration in whole seconds. Execute blocks, reads all of
 * standard output and returns it, giving an empty string when ffprobe is missing or fails; the
 * Async methods run the same work on the thread pool. The classes below are the shapes Json.NET
 * fills from that output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DogaRec.Common
{
    class Ffprobe
    {
        public string pathFfprobe = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffprobe.exe";
        /// <summary>
        /// Replaced on every Execute call after the previous one is disposed.
        /// </summary>
        private Process ffprobeProcess = new Process();

        public async Task<FfprobeInfo> GetInfo(string filepath) {
            String option = "";
            option += "-show_streams";
            option += " -print_format json";
            option += " \"" + filepath + "\"";

            var json = await ExecuteAsync(option);

            // Empty output deserializes to null, so callers get null rather than an exception when
            // ffprobe produced nothing.
            return JsonConvert.DeserializeObject<FfprobeInfo>(json);
        }

        public async Task<TimeSpan> GetDurationAsync(string filepath) {

            return await Task.Run(() =>
            {
                return GetDuration(filepath);
            });
        }

        public TimeSpan GetDuration(string filepath)
        {
            String option = "";
            // Asks only for the format-level duration, which ffprobe prints as a JSON string such
            // as "412.400000".
            option += "-show_entries format=duration";
            option += " -print_format json";
            option += " \"" + filepath + "\"";

            var json = Execute(option);
            FfprobeInfoDuration d = JsonConvert.DeserializeObject<FfprobeInfoDuration>(json);
            // No output (ffprobe missing) or no duration in it (an unreadable file) gives zero.
            if (d?.format?.duration == null)
            {
                return new TimeSpan();
            }
            // The cast drops the fraction: "412.400000" gives 412 seconds, that is 00:06:52.
            return new TimeSpan(0, 0, (int)double.Parse(d.format.duration));
        }
        public async Task<string> ExecuteAsync(string option) {
            return await Task.Run(() =>
            {
                return Execute(option);
            });
        }
        public string Execute(string option)
        {
            string outstring = "";

            if (!File.Exists(pathFfprobe))
            {
                System.Console.WriteLine("Ffprobeが見つかりませんでした。<Ffprobe:Execute>");
                return outstring;
            }

            try
            {
                // Use ProcessStartInfo class
                ffprobeProcess.Dispose();
                ffprobeProcess = new Process();
                ffprobeProcess.StartInfo.CreateNoWindow = true;
                ffprobeProcess.StartInfo.UseShellExecute = false;
                ffprobeProcess.StartInfo.RedirectStandardOutput = true;
                ffprobeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                ffprobeProcess.StartInfo.FileName = pathFfprobe;
                ffprobeProcess.StartInfo.Arguments = option;
                ffprobeProcess.Start();

                // ffprobeからの出力
                outstring = ffprobeProcess.StandardOutput.ReadToEnd();

                ffprobeProcess.WaitForExit();
            }
            catch (Exception e)
            {
                // Exceptions go to the console only, and the method then returns outstring as it
                // stood, usually empty.
                if (e.Source != null)
                {
                    System.Console.WriteLine("Exception source: {0}", e.Source + " > Ffprobe:Execute : " + e.Message + "\n" + e.ToString());
                }
            }
            return outstring;
        }
    }

    [JsonObject("streams")]
    public class FfprobeInfo2
    {
        [JsonProperty("codec_name")]
        public int CodecName { get; set; }
        [JsonProperty("profile")]
        public string Profile { get; set; }
        [JsonProperty("codec_type")]
        public string CodecType { get; set; }
        [JsonProperty("sample_rate")]
        public string SampleRate { get; set; }
        [JsonProperty("channels")]
        public string Channels { get; set; }
    }
    /// <summary>
    /// Property names match ffprobe's JSON keys, so Json.NET binds them without attributes. Keys
    /// absent from a stream leave their defaults, such as 0 for channels on a video stream.
    /// </summary>
    public class Streams
    {
        public int index { get; set; }
        public string codec_name { get; set; }
        public string codec_long_name { get; set; }
        public string profile { get; set; }
        public string codec_type { get; set; }
        public string codec_time_base { get; set; }
        public string codec_tag_string { get; set; }
        public string codec_tag { get; set; }
        public string sample_fmt { get; set; }
        public string sample_rate { get; set; }
        public int channels { get; set; }
        public string channel_layout { get; set; }
        public int bits_per_sample { get; set; }
        public string r_frame_rate { get; set; }
        public string avg_frame_rate { get; set; }
        public string time_base { get; set; }
        public int start_pts { get; set; }
        public string start_time { get; set; }
    }
    public class Format
    {
        /// <summary>
        /// Kept as text because ffprobe prints the duration as a JSON string; GetDuration parses
        /// it.
        /// </summary>
        [JsonProperty("duration")]
        public string duration { get; set; }
    }
    public class FfprobeInfo
    {
        public List<Streams> streams { get; set; }
    }

    public class FfprobeInfoDuration
    {
        /// <summary>
        /// Maps the "format" object of the -show_entries output. It is null when that key is
        /// absent.
        /// </summary>
        [JsonProperty("format")]
        public Format format { get; set; }
    }
}
