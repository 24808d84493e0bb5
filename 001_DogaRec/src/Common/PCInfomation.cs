/*
 * Collects a hardware and software summary of the machine, mostly through WMI, and formats it as
 * report text. Collected values live in the shared pcinfo field. IniPCInfos fills every field with
 * a default, GetInfos runs the individual collectors that overwrite those defaults, and ChkPCInfos
 * puts defaults back where a collector left null or empty. GetPCInfoString runs that sequence
 * itself and then builds the report, converting memory and GPU sizes to GB and MB.
 * GetPhysicalAddressString is separate and static, returning a network card address or a random
 * 12-character fallback.
 */
using System;
using System.Management;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace DogaRec.Common
{
    class PCInfomation
    {
        /// <summary>
        /// Written by every collector and by the reset and check steps. Callers of GetInfosAsync
        /// read the results from here after the task finishes.
        /// </summary>
        public PCInfos pcinfo;

        /// <summary>
        /// マシン情報リセット
        /// </summary>
        private void IniPCInfos()
        {
            // Names get the not-obtained text so the report still shows something, while versions,
            // sizes and other secondary fields start empty.
            String nogetString = "情報が取得できませんでした";

            pcinfo.OSName = nogetString;
            pcinfo.OSVersion = "";
            pcinfo.OSLanguage = nogetString;
            pcinfo.SystemDrive = nogetString;
            pcinfo.OSBit = "";
            pcinfo.CSDVersion = "";

            pcinfo.CPUName = nogetString;

            pcinfo.MemoryVisibleSize = "";
            pcinfo.MemoryVirtualSize = "";
            pcinfo.MemoryType = "";

            // A new empty list on each reset, so HDD entries never accumulate across calls.
            pcinfo.HDDs = new ArrayList();

            pcinfo.MBManufacturer = "";
            pcinfo.MBProduct = nogetString;

            pcinfo.GPUName = nogetString;
            pcinfo.GPUDriverVersion = "";
            pcinfo.GPURam = "";

            pcinfo.SoundManufacturer = "";
            pcinfo.SoundProductName = nogetString;

            pcinfo.PhysicalAddress = "";
        }


        /// <summary>
        /// マシン情報チェック
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        private PCInfos ChkPCInfos(PCInfos pi)
        {
            String nogetString = "情報が取得できませんでした";

            // The first group tests the argument for null or empty. The later group tests the
            // pcinfo field for null only, so an empty string there is kept as it is.
            if (pi.OSName == null || pi.OSName.Equals(""))
                pi.OSName = nogetString;

            if (pi.OSLanguage == null || pi.OSLanguage.Equals(""))
                pi.OSLanguage = nogetString;

            if (pi.SystemDrive == null || pi.SystemDrive.Equals(""))
                pi.SystemDrive = nogetString;

            if (pi.MBProduct == null || pi.MBProduct.Equals(""))
                pi.MBProduct = nogetString;

            if (pi.SoundProductName == null || pi.SoundProductName.Equals(""))
                pi.SoundProductName = nogetString;



            if (pcinfo.PhysicalAddress == null)
                pcinfo.PhysicalAddress = "";

            if (pcinfo.OSVersion == null)
                pcinfo.OSVersion = "";

            if (pcinfo.OSBit == null)
                pcinfo.OSBit = "";

            if (pcinfo.CSDVersion == null)
                pcinfo.CSDVersion = "";
            
            // CPUName is the one field in this null-only group that falls back to the not-obtained
            // text instead of an empty string.
            if (pcinfo.CPUName == null)
                pcinfo.CPUName = nogetString;



            if (pcinfo.MemoryVisibleSize == null)
                pcinfo.MemoryVisibleSize = "";

            if (pcinfo.MemoryVirtualSize == null)
                pcinfo.MemoryVirtualSize = "";

            if (pcinfo.MemoryType == null)
                pcinfo.MemoryType = "";



            if (pcinfo.MBManufacturer == null)
                pcinfo.MBManufacturer = "";



            if (pcinfo.GPUDriverVersion == null)
                pcinfo.GPUDriverVersion = "";

            if (pcinfo.GPURam == null)
                pcinfo.GPURam = "";



            if (pcinfo.SoundManufacturer == null)
                pcinfo.SoundManufacturer = "";

            return pi;
        }

        /// <summary>
        /// マシン情報をコンソールに出力用テキストに変換
        /// </summary>
        /// <returns></returns>
        public string GetPCInfoString()
        {
            // The reset, collect and check steps run synchronously before formatting, so the
            // output reflects the machine at call time. GetInfos also resets on its own, so
            // earlier results held in pcinfo are discarded.
            StringBuilder sb = new StringBuilder();
            String nogetString = "情報が取得できませんでした";

            //初期化
            this.IniPCInfos();

            //取得処理
            this.GetInfos();

            //チェック
            PCInfos infos = this.ChkPCInfos(this.pcinfo);




            //テキスト変換
            sb.Append(Environment.NewLine + Environment.NewLine +
                    "[ システム環境 ]" + Environment.NewLine);
            sb.Append("=========================================="+ Environment.NewLine);

            sb.Append("・ OS - " + infos.OSName + " " + infos.OSBit + " " + infos.CSDVersion + " (" + infos.OSVersion + ")" + Environment.NewLine);
            sb.Append("・ OS言語コード - " + infos.OSLanguage + Environment.NewLine);
            // ImageRuntimeVersion is the CLR version the assembly was built against;
            // GetSystemVersion is the CLR version running it.
            sb.Append("・ .NetFrameWork - ビルド時(" + Assembly.GetExecutingAssembly().ImageRuntimeVersion + ") 実行時(" + RuntimeEnvironment.GetSystemVersion() + ")" + Environment.NewLine);
            sb.Append("・ CPU - " + infos.CPUName + Environment.NewLine);
            if (infos.MemoryVisibleSize != null && !infos.MemoryVisibleSize.Equals(""))
            {
                ulong memoryKb;
                // TotalVisibleMemorySize is reported in kilobytes, so two divisions by 1024 give
                // GB: 16777216 becomes 16.0 GB. With the format #.0, a value below 1 prints
                // without a leading zero, e.g. .5.
                if (ulong.TryParse(infos.MemoryVisibleSize, out memoryKb))
                {
                    sb.Append("・ 物理メモリ - " + (((float)(memoryKb) / 1024) / 1024).ToString("#.0") + " GB " + infos.MemoryType + Environment.NewLine);
                }
                else
                {
                    sb.Append("・ 物理メモリ - " + nogetString + infos.MemoryType + Environment.NewLine);
                }
            }
            else
            {
                sb.Append("・ 物理メモリ - " + nogetString + infos.MemoryType + Environment.NewLine);
            }

            if (infos.GPURam != null && !infos.GPURam.Equals(""))
            {
                infos.GPURam = infos.GPURam.Trim();
                ulong gpuRamBytes;
                if (ulong.TryParse(infos.GPURam, out gpuRamBytes))
                {
                    // AdapterRAM is in bytes, so two divisions by 1024 give MB, e.g. 2147483648
                    // becomes 2048 MB.
                    sb.Append("・ GPU - " + infos.GPUName + " (" + ((float)gpuRamBytes / 1024 / 1024).ToString("#") + " MB)" + Environment.NewLine);
                }
                else
                {
                    // An unparseable size prints the GPU name alone, without a size.
                    sb.Append("・ GPU - " + infos.GPUName + Environment.NewLine);
                }
            }
            else
            {
                sb.Append("・ GPU - " + infos.GPUName + Environment.NewLine);
            }

            sb.Append("・ サウンドカード - " + infos.SoundProductName + Environment.NewLine);
            sb.Append("・ PhysicalAddress - " + infos.PhysicalAddress + Environment.NewLine);
            // ProductVersion comes from the version resource of the executing assembly's file.
            sb.Append("・ どがれこ Version - " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion + Environment.NewLine);
            sb.Append("==========================================");

            return sb.ToString();
        }

        /// <summary>
        /// サブスレッドでマシン情報取得
        /// </summary>
        /// <returns></returns>
        public Task GetInfosAsync()
        {
            // Runs GetInfos on a thread-pool thread. The task only fills pcinfo and returns
            // nothing, and its exceptions are already caught and printed inside GetInfos.
            return Task.Run(() =>
            {
                this.GetInfos();
            });
        }


        /// <summary>
        /// マシン情報取得
        /// </summary>
        private void GetInfos()
        {
            //初期化
            this.IniPCInfos();

            // Collectors run in this order, and the first exception stops the rest, leaving later
            // fields at their reset defaults. The exception is written to the console, not
            // rethrown. getHDDInfos and getMBInfos are not called here and must be run separately
            // to fill HDDs and the board fields.
            try
            {
                this.getOSInfos();
                this.getCPUInfos();
                this.getMemoryInfos();
                this.getGPUInfos();
                this.getSoundInfos();
                this.GetPhysicalAddress();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }


        /// <summary>
        /// WMIの情報を取得
        /// </summary>
        /// <param name="wmiType"></param>
        /// <returns></returns>
        public ArrayList getWMI(String wmiType)
        {
            // Returns one dictionary per instance of the named WMI class, keyed by the property
            // names declared on the class. Properties whose value is null are left out, so the key
            // sets can differ between instances.
            ManagementClass mc = new ManagementClass(wmiType);
            ManagementObjectCollection moc = mc.GetInstances();
            PropertyDataCollection props = mc.Properties;
            ArrayList resultAll = new ArrayList();


            foreach (ManagementObject mo in moc)
            {
                Dictionary<string, string> result = new Dictionary<string, string>();

                foreach (PropertyData prop in props)
                {
                    if (prop.Name != null)
                    {
                        if (mo[prop.Name] != null)
                        {
                            result.Add(prop.Name, mo[prop.Name].ToString());
                        }
                    }
                }
                mo.Dispose();
                resultAll.Add(result);
            }

            return resultAll;

        }

        /// <summary>
        /// OS情報取得
        /// </summary>
        public void getOSInfos()
        {
            ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection moc = mc.GetInstances();
            // Each instance overwrites the fields, so with several instances the last one's values
            // remain.
            foreach (ManagementObject mo in moc)
            {
                if (mo["Caption"] != null)
                    this.pcinfo.OSName = mo["Caption"].ToString();  // OS名取得	
                if (mo["Version"] != null)
                    this.pcinfo.OSVersion = mo["Version"].ToString();
                // OSLanguage is stored as WMI's numeric language code in text form, not as a
                // language name.
                if (mo["OSLanguage"] != null)
                    this.pcinfo.OSLanguage = mo["OSLanguage"].ToString();
                if (mo["SystemDrive"] != null)
                    this.pcinfo.SystemDrive = mo["SystemDrive"].ToString();

                if (mo["CSDVersion"] != null)
                    this.pcinfo.CSDVersion = mo["CSDVersion"].ToString();

                mo.Dispose();
            }
            moc.Dispose();
            mc.Dispose();

            // Bitness comes from the runtime rather than WMI, so it is set even when the query
            // above returned nothing.
            if (Environment.Is64BitOperatingSystem)
            {
                this.pcinfo.OSBit = "64bit";
            }
            else
            {
                this.pcinfo.OSBit = "32bit";
            }

        }

        /// <summary>
        /// CPU情報取得
        /// </summary>
        public void getCPUInfos()
        {
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();

            // With several processors, the name of the last instance enumerated is kept.
            foreach (ManagementObject mo in moc)
            {
                if (mo["Name"] != null)
                    this.pcinfo.CPUName = mo["Name"].ToString();	// CPUの情報

                mo.Dispose();
            }
            moc.Dispose();
            mc.Dispose();
        }

        /// <summary>
        /// メモリ情報取得
        /// </summary>
        public void getMemoryInfos()
        {
            ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                // Sizes are kept as the raw kilobyte strings from WMI; GetPCInfoString converts
                // them.
                if (mo["TotalVisibleMemorySize"] != null)
                    this.pcinfo.MemoryVisibleSize = mo["TotalVisibleMemorySize"].ToString();

                if (mo["TotalVirtualMemorySize"] != null)
                    this.pcinfo.MemoryVirtualSize = mo["TotalVirtualMemorySize"].ToString();

                mo.Dispose();
            }
            moc.Dispose();
            mc.Dispose();
        }

        /// <summary>
        /// HDー情報取得
        /// </summary>
        public void getHDDInfos()
        {
            this.pcinfo.HDDs = new ArrayList();

            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives)
            {
                // Only fixed drives are listed. Comparing the enum's ToString to Fixed is
                // equivalent to comparing with DriveType.Fixed.
                if (drive.DriveType.ToString() == "Fixed")
                {
                    StringBuilder tmp = new StringBuilder();
                    tmp.Append("\t- ドライブ名：" + drive.Name + Environment.NewLine);
                    
                    // A drive that is not ready still gets an entry, holding only its name,
                    // because reading its format or sizes would throw.
                    if (drive.IsReady)
                    {
                        tmp.Append("\t- フォーマット：" + drive.DriveFormat + Environment.NewLine);
                        // Bytes divided by 1024 three times give GB, e.g. 536870912000 becomes
                        // 500.0 GB.
                        tmp.Append("\t- 全容量：" + (((float)(drive.TotalSize) / 1024) / 1024 / 1024).ToString("#.0") + " GB" + Environment.NewLine);
                        tmp.Append("\t- 空き量量：" + (((float)(drive.AvailableFreeSpace) / 1024) / 1024 / 1024).ToString("#.0") + " GB");
                    }

                    this.pcinfo.HDDs.Add(tmp.ToString());
                }

            }

        }

        /// <summary>
        /// MB情報を取得
        /// </summary>
        public void getMBInfos()
        {
            ManagementClass mc = new ManagementClass("Win32_BaseBoard");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                if (mo["Manufacturer"] != null)
                    this.pcinfo.MBManufacturer = mo["Manufacturer"].ToString();
                if (mo["Product"] != null)
                    this.pcinfo.MBProduct = mo["Product"].ToString();
                mo.Dispose();
            }
            moc.Dispose();
            mc.Dispose();
        }


        /// <summary>
        /// その他GPU情報取得
        /// </summary>
        public void getGPUInfos()
        {
            //↓GPU情報
            ManagementClass mc = new ManagementClass("Win32_VideoController");
            ManagementObjectCollection moc = mc.GetInstances();


            // Each video controller overwrites the previous one, so on a machine with several
            // adapters the name and RAM both come from the last one enumerated.
            foreach (ManagementObject mo in moc)
            {
                if (mo["Name"] != null)
                    this.pcinfo.GPUName = mo["Name"].ToString();

                if (mo["AdapterRAM"] != null)
                    this.pcinfo.GPURam = mo["AdapterRAM"].ToString();

                mo.Dispose();
            }
            moc.Dispose();
            mc.Dispose();

        }

        /// <summary>
        /// サウンド情報取得
        /// </summary>
        public void getSoundInfos()
        {
            ManagementClass mc = new ManagementClass("Win32_SoundDevice");
            ManagementObjectCollection moc = mc.GetInstances();

            // As with the other collectors, the last sound device enumerated supplies the values.
            foreach (ManagementObject mo in moc)
            {
                if (mo["Manufacturer"] != null)
                    this.pcinfo.SoundManufacturer = mo["Manufacturer"].ToString();

                if (mo["ProductName"] != null)
                    this.pcinfo.SoundProductName = mo["ProductName"].ToString();

                mo.Dispose();
            }
            moc.Dispose();
            mc.Dispose();
        }


        /// <summary>
        /// ネットワークカードの物理アドレスを取得
        /// </summary>
        public void GetPhysicalAddress()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                OperationalStatus status = nic.OperationalStatus;

                // The first interface that is up is taken and the loop stops.
                // PhysicalAddress.ToString gives the hex digits with no separators, e.g.
                // 001A2B3C4D5E.
                if (status == OperationalStatus.Up)//使用されていること
                {
                    this.pcinfo.PhysicalAddress = nic.GetPhysicalAddress().ToString();
                    break;
                }
            }
        }


        /// <summary>
        /// ネットワークカードの物理アドレスを取得
        /// 物理アドレスが取得できなかったときは GUID から12文字を取得
        /// </summary>
        /// <returns></returns>
        public static String GetPhysicalAddressString()
        {
            String result = "";

            // Any failure while listing interfaces is swallowed and treated as no address found.
            try
            {
                NetworkInterface[] NICs = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface nic in NICs)
                {
                    OperationalStatus status = nic.OperationalStatus;
                    

                    // The loop does not stop, so when several interfaces are up and have an
                    // address, the last one enumerated is returned.
                    if (status == OperationalStatus.Up && !String.IsNullOrEmpty(nic.GetPhysicalAddress().ToString()))//使用されていること
                    {
                        result = nic.GetPhysicalAddress().ToString();
                    }
                }
            }
            catch { }


            if (String.IsNullOrEmpty(result))
            {
                // The fallback is the first 12 hex digits of a new random GUID. That is the same
                // length as a MAC address in this form, but it differs on every call.
                result = System.Guid.NewGuid().ToString("N").Substring(0, 12);
            }


            return result;
        }

    }
}
