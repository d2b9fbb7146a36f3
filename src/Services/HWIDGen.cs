/*
 * Builds a machine fingerprint from three identifiers and hashes them with a salt into
 * "<toolName>_<64 hex chars>". The three identifiers are a machine or user GUID from the registry,
 * a system-volume and physical-disk serial, and a hash of SMBIOS firmware fields and processor
 * registry values. Each source method tries several strategies in order, swallows exceptions, and
 * moves on when a value is missing or rejected by IsValidHardwareString, ending with an
 * environment-based or constant fallback. Results are kept in static cache fields, so hardware and
 * registry are queried only on the first call in a process. Native data comes through kernel32
 * P/Invoke calls and the 64-bit registry view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace Hub_Manager.Services
{
    /// <summary>
    /// Holds no state apart from the three cache fields. Each public getter can be called on its
    /// own, and GenerateHWID calls them in the order UUID, disk, CPU.
    /// </summary>
    public static class HWIDGen
    {
        // SALT BÍ MẬT
        private const string SECRET_SALT = "YOUR_SECRET_SALT";
        
        // Words and codes used natively by Windows Kernel API to query low-level hardware structures
        private const uint RSMB_SIGNATURE = 0x52534D42; // 'RSMB'
        /// <summary>
        /// Arguments for CreateFileW and DeviceIoControl in ReadPhysicalDiskSerial. The share flags
        /// let the device be opened while other handles to it exist, and OPEN_EXISTING makes the
        /// call fail rather than create anything when the path is absent.
        /// </summary>
        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x2D1400;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint OPEN_EXISTING = 3;

        /// <summary>
        /// Null means not yet computed. Every return path of GetUUID, GetDiskSerial and GetCPUID
        /// assigns its field before returning, so later calls in the same process return the first
        /// result.
        /// </summary>
        private static string _cachedUuid = null;
        private static string _cachedDisk = null;
        private static string _cachedCpu = null;

        #region Native Windows Kernel32 P/Invoke Structures & Methods

        /// <summary>
        /// Only the volume serial number is wanted, so the name buffers are passed as null with
        /// size 0.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetVolumeInformationW(
            string lpRootPathName,
            StringBuilder lpVolumeNameBuffer,
            uint nVolumeNameSize,
            out uint lpVolumeSerialNumber,
            out uint lpMaximumComponentLength,
            out uint lpFileSystemFlags,
            StringBuilder lpFileSystemNameBuffer,
            uint nFileSystemNameSize);

        /// <summary>
        /// ReadStaticSmbiosAndCpuSignature calls this twice: with a null buffer to learn the table
        /// size, then with an allocated buffer to read it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetSystemFirmwareTable(
            uint FirmwareTableProviderSignature,
            uint FirmwareTableID,
            IntPtr pFirmwareTableBuffer,
            uint BufferSize);

        /// <summary>
        /// Returns a device handle, or INVALID_HANDLE_VALUE (-1) on failure, which
        /// ReadPhysicalDiskSerial checks for.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFileW(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            IntPtr lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped);

        /// <summary>
        /// Releases the handle from CreateFileW in ReadPhysicalDiskSerial's finally block.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        #endregion

        /// <summary>
        /// Hàm tổng hợp chuẩn xác: GenerateHWID(toolName)
        /// </summary>
        public static string GenerateHWID(string toolName = "Software")
        {
            // The three sources and the salt are joined in fixed order with '|', so a change in
            // any one gives a different ID. For example, toolName "Software" gives "Software_"
            // followed by 64 lowercase hex characters.
            try
            {
                string uuid = GetUUID();
                string disk = GetDiskSerial();
                string cpu = GetCPUID();

                string rawFingerprint = $"{uuid}|{disk}|{cpu}|{SECRET_SALT}";
                string shaHash = ComputeSHA256(rawFingerprint);

                return $"{toolName}_{shaHash}";
            }
            catch
            {
                // Used if anything in the try block throws. It keeps the same output shape, but
                // the value depends only on machine name and user name, so it differs from the
                // hardware-based ID.
                string fallbackData = $"{Environment.MachineName}|{Environment.UserName}|{SECRET_SALT}";
                return $"{toolName}_{ComputeSHA256(fallbackData)}";
            }
        }

        /// <summary>
        /// Truy xuất mã UUID máy tính (tương đương GetUUID)
        /// </summary>
        public static string GetSystemUUID()
        {
            // Alias of GetUUID, sharing its cache.
            return GetUUID();
        }

        public static string GetUUID()
        {
            // The value returned is the raw identifier, not a hash; GenerateHWID hashes it
            // together with the other sources.
            if (_cachedUuid != null) return _cachedUuid;

            // 1. Registry MachineGuid
            try
            {
                string machineGuid = ReadRegistryString(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid");
                if (IsValidHardwareString(machineGuid))
                {
                    _cachedUuid = machineGuid;
                    return _cachedUuid;
                }
            }
            catch { }

            // 2. Phương pháp Registry Hardware Profile GUID
            try
            {
                string hwGuid = ReadRegistryString(@"SYSTEM\CurrentControlSet\Control\IDConfigDB\Hardware Profiles\0001", "HwProfileGuid");
                // The registry stores this GUID wrapped in braces, which are stripped so the value
                // has the same bare form as MachineGuid. The null-conditional operators turn a
                // missing value into null, which validation rejects.
                string normalized = hwGuid?.Trim(new[] { '{', '}' })?.Trim();
                if (IsValidHardwareString(normalized))
                {
                    _cachedUuid = normalized;
                    return _cachedUuid;
                }
            }
            catch { }

            // 3. Product ID của Windows
            try
            {
                string productId = ReadRegistryString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductId");
                if (IsValidHardwareString(productId))
                {
                    _cachedUuid = productId;
                    return _cachedUuid;
                }
            }
            catch { }

            // 4. Mã Windows SID (Security Identifier) của người dùng hiện tại
            try
            {
                // Unlike the earlier sources, the SID belongs to the current user account, so this
                // fallback differs between users of one machine.
                string sid = WindowsIdentity.GetCurrent().User?.Value;
                if (IsValidHardwareString(sid))
                {
                    _cachedUuid = sid.Trim();
                    return _cachedUuid;
                }
            }
            catch { }

            // Reached only when all four sources fail or are rejected; for example, machine "HOST"
            // and user "user" give "HOST_user".
            _cachedUuid = $"{Environment.MachineName}_{Environment.UserName}";
            return _cachedUuid;
        }

        /// <summary>
        /// Lấy mã định danh ổ đĩa hệ thống (GetDiskSerial)
        /// </summary>
        public static string GetDiskSerial()
        {
            if (_cachedDisk != null) return _cachedDisk;

            // Path.GetPathRoot of the system directory gives the system volume root, so
            // C:\Windows\system32 yields C:\. The trailing backslash is needed by
            // GetVolumeInformationW. It is then removed to form the drive name C: and the device
            // path \\.\C: used by the physical query.
            string sysDrive = Path.GetPathRoot(Environment.SystemDirectory) ?? @"C:\";
            if (!sysDrive.EndsWith("\\")) sysDrive += @"\";
            
            string driveLetter = sysDrive.TrimEnd('\\');
            string physPath = @"\\.\" + driveLetter;
            
            string volumeSerial = string.Empty;

            // Chiến thuật 1: Truy xuất qua Kernel32 GetVolumeInformationW
            try
            {
                // The 32-bit serial becomes eight uppercase hex digits, so 0x1A2B3C4D becomes
                // 1A2B3C4D. Zero is skipped as unset.
                if (GetVolumeInformationW(sysDrive, null, 0, out uint volSerialNumber, out _, out _, null, 0))
                {
                    if (volSerialNumber != 0)
                    {
                        string hexValue = volSerialNumber.ToString("X8");
                        if (IsValidHardwareString(hexValue))
                            volumeSerial = hexValue;
                    }
                }
            }
            catch { }

            // Chiến thuật 2: Quét nhanh dữ liệu Mapping trong Windows Registry
            if (string.IsNullOrEmpty(volumeSerial))
            {
                try
                {
                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (RegistryKey mounted = hklm.OpenSubKey(@"SYSTEM\MountedDevices"))
                    {
                        // MountedDevices maps DOS device names to binary blobs, and blobs shorter
                        // than 4 bytes are ignored. The bytes are hex-encoded and cut to at most
                        // 16 characters; for example, a 12-byte value gives 24 hex characters, of
                        // which the first 16 are kept.
                        byte[] binary = mounted?.GetValue($"\\DosDevices\\{driveLetter}") as byte[];
                        if (binary != null && binary.Length >= 4)
                        {
                            string hexValue = BitConverter.ToString(binary).Replace("-", "");
                            if (IsValidHardwareString(hexValue))
                                volumeSerial = hexValue.Substring(0, Math.Min(16, hexValue.Length));
                        }
                    }
                }
                catch { }
            }

            // Chiến thuật 3: Dùng DeviceIoControl để đọc Serial Number của ổ cứng vật lý
            string physicalSerial = ReadPhysicalDiskSerial(physPath);
            // The physical serial is read through the system volume's device path first, then
            // through the first physical drive. An empty string from a failed read fails
            // validation and triggers the second attempt.
            if (!IsValidHardwareString(physicalSerial))
            {
                physicalSerial = ReadPhysicalDiskSerial(@"\\.\PhysicalDrive0");
            }

            // Ghép hai lớp định danh thành một khóa
            if (IsValidHardwareString(volumeSerial) && IsValidHardwareString(physicalSerial))
            {
                // When both layers are valid they are joined with an underscore, as in
                // 1A2B3C4D_<serial>. Otherwise whichever one is valid is used alone.
                _cachedDisk = $"{volumeSerial}_{physicalSerial}";
                return _cachedDisk;
            }
            else if (IsValidHardwareString(volumeSerial))
            {
                _cachedDisk = volumeSerial;
                return _cachedDisk;
            }
            else if (IsValidHardwareString(physicalSerial))
            {
                _cachedDisk = physicalSerial;
                return _cachedDisk;
            }

            // Dự phòng 4: Mã ngày tạo thư mục Windows
            try
            {
                string winPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                if (!string.IsNullOrEmpty(winPath) && System.IO.Directory.Exists(winPath))
                {
                    // The Windows folder's creation time in UTC ticks, as hex. X8 only sets a
                    // minimum of eight digits, so the full tick count is kept.
                    _cachedDisk = System.IO.Directory.GetCreationTimeUtc(winPath).Ticks.ToString("X8");
                    return _cachedDisk;
                }
            }
            catch { }

            // Constant last resort, identical on every machine that reaches it.
            _cachedDisk = "VOL_FALLBACK_DISK";
            return _cachedDisk;
        }

        /// <summary>
        /// Giao tiếp trực tiếp DeviceIoControl để đọc Serial Number phần cứng thực tế của ổ đĩa
        /// </summary>
        private static string ReadPhysicalDiskSerial(string devicePath)
        {
            // Access rights of 0 open the device for property queries only, without reading or
            // writing its data.
            IntPtr hDevice = CreateFileW(devicePath, 0, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // Both zero and -1 count as failure; the empty string tells the caller to try another
            // path.
            if (hDevice == IntPtr.Zero || hDevice == new IntPtr(-1))
            {
                return string.Empty;
            }

            // Tạo STORAGE_PROPERTY_QUERY buffer cấu trúc 12 bytes cho yêu cầu đọc thông tin thiết bị ổ cứng
            IntPtr pInBuffer = Marshal.AllocHGlobal(12);
            uint outBufferSize = 512;
            IntPtr pOutBuffer = Marshal.AllocHGlobal((int)outBufferSize);

            try
            {
                // PropertyId = 0 (StorageDeviceProperty), QueryType = 0 (PropertyStandardQuery)
                for (int i = 0; i < 12; i++) Marshal.WriteByte(pInBuffer, i, 0);
                // Zeroing the output means bytes past what the driver wrote read as terminators,
                // so PtrToStringAnsi stops inside the buffer when the descriptor is shorter than
                // 512 bytes.
                for (int i = 0; i < (int)outBufferSize; i++) Marshal.WriteByte(pOutBuffer, i, 0);

                bool success = DeviceIoControl(
                    hDevice,
                    IOCTL_STORAGE_QUERY_PROPERTY,
                    pInBuffer,
                    12,
                    pOutBuffer,
                    outBufferSize,
                    out uint bytesReturned,
                    IntPtr.Zero);

                // At least 32 bytes are required so the offset field at 24 lies within returned
                // data. An offset of 0 means no serial is reported, and an offset at or past 512
                // would point outside the buffer; both are rejected.
                if (success && bytesReturned >= 32)
                {
                    // Trường SerialNumberOffset luôn chứa ở vị trí offset 24 (4 bytes)
                    int serialNumberOffset = Marshal.ReadInt32(pOutBuffer, 24);
                    if (serialNumberOffset > 0 && serialNumberOffset < (int)outBufferSize)
                    {
                        // Reads a zero-terminated ANSI string at that offset and trims padding
                        // spaces; a blank result falls through to the empty return.
                        string serial = Marshal.PtrToStringAnsi(pOutBuffer + serialNumberOffset)?.Trim();
                        if (!string.IsNullOrWhiteSpace(serial))
                        {
                            return serial;
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // The finally block also runs on the early return of a serial, so after a
                // successful open both buffers and the handle are released on every path.
                if (pInBuffer != IntPtr.Zero) Marshal.FreeHGlobal(pInBuffer);
                if (pOutBuffer != IntPtr.Zero) Marshal.FreeHGlobal(pOutBuffer);
                CloseHandle(hDevice);
            }

            return string.Empty;
        }

        /// <summary>
        /// Truy xuất mã ID vi xử lý CPU (GetCpuId)
        /// </summary>
        public static string GetCpuId()
        {
            // Alias of GetCPUID, sharing its cache.
            return GetCPUID();
        }

        public static string GetCPUID()
        {
            if (_cachedCpu != null) return _cachedCpu;

            try
            {
                // The SMBIOS reader returns null when none of its fields is valid, which this
                // check rejects.
                string comboFingerprint = ReadStaticSmbiosAndCpuSignature();
                if (IsValidHardwareString(comboFingerprint))
                {
                    _cachedCpu = comboFingerprint;
                    return _cachedCpu;
                }
            }
            catch { }

            // Dự phòng: Băm thông số kiến trúc CPU môi trường
            try
            {
                string arch = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
                if (IsValidHardwareString(arch))
                {
                    // Hashing gives this fallback the same shape as the primary result: the first
                    // 32 hex characters of the SHA-256, uppercased.
                    _cachedCpu = ComputeSHA256(arch).Substring(0, 32).ToUpperInvariant();
                    return _cachedCpu;
                }
            }
            catch { }

            // For example, a machine with 8 logical processors gives CPU_8_CORES.
            _cachedCpu = $"CPU_{Environment.ProcessorCount}_CORES";
            return _cachedCpu;
        }

        /// <summary>
        /// Walks the raw SMBIOS table for the first system UUID (type 1), baseboard strings (type
        /// 2) and processor ID (type 4), then adds two processor values from the registry. It
        /// returns the first 32 uppercase hex characters of the SHA-256 of the valid fields joined
        /// by '|'. Exceptions in the table walk are swallowed, so fields found before a failure are
        /// still used.
        /// </summary>
        public static string ReadStaticSmbiosAndCpuSignature()
        {
            string msboardSerial = string.Empty;
            string boardSerial = string.Empty;
            string productSerial = string.Empty;
            string sysUuid = string.Empty;
            
            // 1. Truy xuất phần cứng RSMB Firmware Table
            try
            {
                // A null buffer with size 0 returns the size needed. Sizes below 16 or above 1 MiB
                // are not read, which bounds the allocation.
                uint tableSize = GetSystemFirmwareTable(RSMB_SIGNATURE, 0, IntPtr.Zero, 0);
                if (tableSize >= 16 && tableSize <= 1048576)
                {
                    IntPtr pData = Marshal.AllocHGlobal((int)tableSize);
                    try
                    {
                        uint actualRead = GetSystemFirmwareTable(RSMB_SIGNATURE, 0, pData, tableSize);
                        // The second call returns the bytes written. They are copied into a
                        // managed array so parsing uses bounds-checked indexing.
                        if (actualRead >= 16)
                        {
                            byte[] raw = new byte[(int)actualRead];
                            Marshal.Copy(pData, raw, 0, (int)actualRead);

                            int pos = 8; // Bỏ qua 8 byte header RawSMBIOSData
                            // Each structure has a 4-byte header (type, length, handle), a
                            // formatted area of length bytes, then a string set ending in two zero
                            // bytes. The loop needs the header to fit, and a length under 4 or an
                            // area running past the data stops the walk.
                            while (pos + 4 <= raw.Length)
                            {
                                byte type = raw[pos];
                                byte length = raw[pos + 1];

                                if (length < 4 || pos + length > raw.Length)
                                    break;

                                List<string> strings = new List<string>();
                                int tableEnd = pos + length;
                                // sp starts just after the formatted area, where a zero byte means
                                // an empty set, skipped as its 00 00 pair. Otherwise each
                                // zero-terminated string is collected in order, and a second zero
                                // after a terminator ends the set. For example, bytes 41 42 00 43
                                // 00 00 give ["AB", "C"] and leave sp at the next structure.
                                int sp = tableEnd;
                                
                                while (sp < raw.Length)
                                {
                                    if (raw[sp] == 0)
                                    {
                                        if (sp != tableEnd)
                                            break;
                                        sp++;
                                        if (sp < raw.Length && raw[sp] == 0)
                                            sp++;
                                        break;
                                    }

                                    int strEnd = sp;
                                    while (strEnd < raw.Length && raw[strEnd] != 0) strEnd++;

                                    string val = Encoding.ASCII.GetString(raw, sp, strEnd - sp).Trim();
                                    strings.Add(val);

                                    sp = strEnd + 1;
                                    if (sp < raw.Length && raw[sp] == 0)
                                    {
                                        sp++;
                                        break;
                                    }
                                }

                                // TYPE 1: System Information (Trích xuất mã UUID của mainboard)
                                if (type == 1 && length >= 24 && string.IsNullOrEmpty(sysUuid))
                                {
                                    // The UUID is the 16 bytes at offset 8. Its first three groups
                                    // are stored little-endian, so their bytes are reversed, while
                                    // the last two keep their order. Bytes 00 through 0F format as
                                    // 03020100-0504-0706-0809-0A0B0C0D0E0F, and an all-zero or
                                    // all-FF UUID fails validation.
                                    byte[] u = new byte[16];
                                    Buffer.BlockCopy(raw, pos + 8, u, 0, 16);
                                    string formatted = $"{u[3]:X2}{u[2]:X2}{u[1]:X2}{u[0]:X2}-{u[5]:X2}{u[4]:X2}-{u[7]:X2}{u[6]:X2}-{u[8]:X2}{u[9]:X2}-{u[10]:X2}{u[11]:X2}{u[12]:X2}{u[13]:X2}{u[14]:X2}{u[15]:X2}";
                                    if (IsValidHardwareString(formatted))
                                        sysUuid = formatted;
                                }
                                // TYPE 2: Baseboard Information (Motherboard Serial)
                                else if (type == 2 && length >= 8)
                                {
                                    // Bytes 5 and 7 of the formatted area are string indices
                                    // resolved through GetSmbiosString; only the first valid value
                                    // of each is kept.
                                    string msSerialStr = GetSmbiosString(raw, pos, length, strings, 5);
                                    string bsSerialStr = GetSmbiosString(raw, pos, length, strings, 7);

                                    if (string.IsNullOrEmpty(msboardSerial) && IsValidHardwareString(msSerialStr))
                                        msboardSerial = msSerialStr;
                                    if (string.IsNullOrEmpty(boardSerial) && IsValidHardwareString(bsSerialStr))
                                        boardSerial = bsSerialStr;
                                }
                                // TYPE 4: Processor Information (ID vi xử lý CPU)
                                else if (type == 4 && length >= 16 && string.IsNullOrEmpty(productSerial))
                                {
                                    // The eight bytes at offsets 8 through 15 are written from the
                                    // highest offset down, so bytes 01 02 03 04 05 06 07 08
                                    // produce 0807060504030201.
                                    string cpuSig = $"{raw[pos + 15]:X2}{raw[pos + 14]:X2}{raw[pos + 13]:X2}{raw[pos + 12]:X2}{raw[pos + 11]:X2}{raw[pos + 10]:X2}{raw[pos + 9]:X2}{raw[pos + 8]:X2}";
                                    if (IsValidHardwareString(cpuSig))
                                        productSerial = cpuSig;
                                }
                                // TYPE 127: End-of-Table
                                else if (type == 127)
                                {
                                    // Type 127 marks the end of the table, so nothing after it is
                                    // parsed.
                                    break;
                                }

                                // The next structure begins where this one's string set ended.
                                pos = sp;
                            }
                        }
                    }
                    finally
                    {
                        // Freed even when parsing throws, before the outer catch swallows the
                        // exception.
                        Marshal.FreeHGlobal(pData);
                    }
                }
            }
            catch { }

            // 2. Bổ sung thông tin CPU và mainboard từ Registry
            string registryCpuIdentifier = ReadRegistryString(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString");
            // ReadRegistryString returns null on any failure, so these calls need no try block;
            // null values are dropped by the validation below.
            string registryCpuIdentifierAlt = ReadRegistryString(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "Identifier");

            if (!IsValidHardwareString(msboardSerial))
            {
                // When no valid value came from baseboard offset 5, the registry's
                // BaseBoardProduct fills that slot.
                string mbProduct = ReadRegistryString(@"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct");
                if (IsValidHardwareString(mbProduct))
                    msboardSerial = mbProduct;
            }

            // Ghép nối các trường rồi băm SHA256
            List<string> verifiedFingerprintFields = new List<string>();
            // Fields are added in fixed order, and invalid ones are skipped rather than left
            // empty. Losing one source therefore changes the joined string and the hash.
            if (IsValidHardwareString(sysUuid)) verifiedFingerprintFields.Add(sysUuid);
            if (IsValidHardwareString(msboardSerial)) verifiedFingerprintFields.Add(msboardSerial);
            if (IsValidHardwareString(boardSerial)) verifiedFingerprintFields.Add(boardSerial);
            if (IsValidHardwareString(productSerial)) verifiedFingerprintFields.Add(productSerial);
            if (IsValidHardwareString(registryCpuIdentifier)) verifiedFingerprintFields.Add(registryCpuIdentifier);
            if (IsValidHardwareString(registryCpuIdentifierAlt)) verifiedFingerprintFields.Add(registryCpuIdentifierAlt);

            // Null signals that nothing was found; GetCPUID then uses its fallbacks.
            if (verifiedFingerprintFields.Count == 0) return null;

            string allRaw = string.Join("|", verifiedFingerprintFields);
            // The first 32 hex characters keep 128 bits of the 256-bit digest.
            return ComputeSHA256(allRaw).Substring(0, 32).ToUpperInvariant();
        }

        private static string GetSmbiosString(byte[] raw, int pos, int len, List<string> strings, int offset)
        {
            // Offsets at or beyond the structure length lie outside this structure, so an empty
            // string is returned instead of reading the next structure's bytes.
            if (offset >= len) return string.Empty;
            byte idx = raw[pos + offset];
            // String indices are 1-based and 0 means no string; an index past the collected list
            // also yields empty.
            if (idx <= 0 || idx > strings.Count) return string.Empty;
            return strings[idx - 1];
        }

        private static string ReadRegistryString(string subKey, string valueName)
        {
            try
            {
                // The 64-bit view is opened explicitly so a 32-bit process reads the same keys as
                // a 64-bit one rather than the redirected WOW6432Node view.
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey rk = hklm.OpenSubKey(subKey))
                {
                    // A missing key or value, or any exception, yields null; values of any type
                    // are converted with ToString and trimmed.
                    object val = rk?.GetValue(valueName);
                    if (val != null)
                        return val.ToString()?.Trim();
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Lọc bỏ serial ảo, mã mặc định nhà máy
        /// </summary>
        public static bool IsValidHardwareString(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            // Comparison uses the trimmed, uppercased value, so placeholders match regardless of
            // case or surrounding spaces.
            string v = value.Trim().ToUpperInvariant();
            
            if (v == "0" || v == "00000000" || v == "UNKNOWN" || v == "UNKNOWN_UUID" || v == "UNKNOWN_CPU" || v == "UNKNOWN_DISK" ||
                v == "TO BE FILLED BY O.E.M." || v == "DEFAULT STRING" || v == "NONE" || v == "N/A" ||
                v == "SYSTEM SERIAL NUMBER" || v == "SYSTEM PRODUCT NAME" || v == "BASE BOARD SERIAL NUMBER")
                return false;
                
            // Strings made only of 0, F, hyphen, underscore and dot are treated as padding. For
            // example, 00000000-0000-0000-0000-000000000000 and ffffffff both reduce to empty and
            // are rejected, while 1A2B3C4D keeps characters and passes.
            string cleanPadding = v.Replace("0", "").Replace("F", "").Replace("-", "").Replace("_", "").Replace(".", "").Trim();
            if (cleanPadding.Length == 0) return false;
            
            return true;
        }

        public static string ComputeSHA256(string rawData)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // Input is UTF-8 encoded, and the 32-byte digest becomes 64 lowercase hex
                // characters, two per byte.
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                StringBuilder sb = new StringBuilder(bytes.Length * 2);
                for (int i = 0; i < bytes.Length; i++)
                {
                    sb.Append(bytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Băm HMAC-SHA256 với khóa bí mật, trả về chuỗi hex
        /// </summary>
        public static string ComputeHMACSHA256(string rawData, string secretKey)
        {
            // Key and data are both UTF-8 encoded. The result has the same 64-character lowercase
            // hex form as ComputeSHA256.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                byte[] bytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                StringBuilder sb = new StringBuilder(bytes.Length * 2);
                for (int i = 0; i < bytes.Length; i++)
                {
                    sb.Append(bytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
