/*
 * Plain value bag of machine details: OS, CPU, memory, motherboard, GPU, sound device and network
 * address as strings, plus an untyped list of disks.
 */
using System.Collections;

namespace DogaRec.Common
{
	public struct PCInfos
	{
		public string OSName;
		public string OSVersion;
		public string OSLanguage;
		public string SystemDrive;
		public string OSBit;
		public string CSDVersion;
		public string CPUName;
		public string MemoryVisibleSize;
		public string MemoryVirtualSize;
		public string MemoryType;
		public ArrayList HDDs;
		public string MBManufacturer;
		public string MBProduct;
		public string GPUName;
		public string GPUDriverVersion;
		public string GPURam;
		public string SoundManufacturer;
		public string SoundProductName;
		public string PhysicalAddress;
	}
}
