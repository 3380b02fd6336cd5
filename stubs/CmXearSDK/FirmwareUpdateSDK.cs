// Stand-in for the vendor's firmware-update SDK (not the real SDK): the called members only. The
// device is the audio endpoint of the device data with the given USB VID/PID; its firmware
// version is that endpoint's USB revision number. An update reads the firmware file in chunks,
// reporting progress; nothing is written and the version stays.
using System;
using System.IO;
using System.Linq;
using Cmedia;

namespace Zalrerel.FirmwareUpdateSDK
{
    public enum CmFirmwareIC { CFI_CM2025, CFI_CM2206 }

    public class FirmwareUpdater
    {
        const int ChunkSize = 4096;

        readonly CmFirmwareIC chip;
        readonly int vendorID;
        readonly int productID;

        public FirmwareUpdater(CmFirmwareIC chip, int vendorID, int productID)
        {
            this.chip = chip;
            this.vendorID = vendorID;
            this.productID = productID;
        }

        public bool GetVersion(out string version, out string error)
        {
            version = FindDevice(out error)?.Info.UsbRevisionNumber;
            return version != null;
        }

        /// <summary>
        /// Reads the firmware file in chunks; progress (0..100) is reported on the calling thread
        /// after each chunk.
        /// </summary>
        public bool Update(string filePath, Action<int> progress, out string error)
        {
            if (FindDevice(out error) == null) return false;
            if (!File.Exists(filePath))
            {
                error = $"Firmware file not found: {filePath}";
                return false;
            }

            using (var file = File.OpenRead(filePath))
            {
                if (file.Length == 0)
                {
                    error = $"Firmware file is empty: {filePath}";
                    return false;
                }

                var chunk = new byte[ChunkSize];
                progress(0);
                while (file.Read(chunk, 0, chunk.Length) > 0)
                {
                    progress((int)(file.Position * 100 / file.Length));
                }
            }
            return true;
        }

        AudioEndpoint FindDevice(out string error)
        {
            var device = DeviceFile.Load().Endpoints.FirstOrDefault(x => x.Info.UsbVendorID == vendorID && x.Info.UsbProductID == productID);
            error = device == null ? $"No {chip} device {vendorID:X4}:{productID:X4} found" : null;
            return device;
        }
    }
}
