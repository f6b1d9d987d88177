/*
 * Holds managed mirrors of Windows power-notification and display-configuration structures and
 * enums. POWERBROADCAST_SETTING is what MainWindow's OnPowerBroadcast reads from a power
 * broadcast's lParam through Marshal.PtrToStructure. The DISPLAYCONFIG types nest inside one
 * another, so each field's order and size must match the native layout byte for byte. These
 * structs get sequential layout by C# default, and the union fixes its size explicitly.
 */
using System;
using System.Runtime.InteropServices;

namespace AfterCloselidTemp
{
    /// <summary>
    /// Pack = 4 places DataLength at offset 16 and Data at offset 20, straight after the 16-byte
    /// GUID. Only the first data byte is mapped, and MainWindow acts on the lid switch when that
    /// byte is nonzero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct POWERBROADCAST_SETTING
    {
        public Guid PowerSetting;
        public uint DataLength;
        public byte Data;
    }

    /// <summary>
    /// tagAutoRotationState function returns state of autorotation enable/disable state
    /// </summary>
    public enum tagAR_STATE : uint
    {
        /// <summary>
        /// Values are bit flags combined by OR, so one state can carry several reasons, for example
        /// AR_MULTIMON | AR_LAPTOP = 0x88; AR_ENABLED is the absence of every flag.
        /// </summary>
        AR_ENABLED = 0,
        AR_DISABLED = 0x1,
        AR_SUPPRESSED = 0x2,
        AR_REMOTESESSION = 0x4,
        AR_MULTIMON = 0x8,
        AR_NOSENSOR = 0x10,
        AR_NOT_SUPPORTED = 0x20,
        AR_DOCKED = 0x40,
        AR_LAPTOP = 0x80
    }

    public enum DISPLAYCONFIG_MODE_INFO_TYPE : int
    {
        DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE = 0x00000001,
        DISPLAYCONFIG_MODE_INFO_TYPE_TARGET = 0x00000002,
        /// <summary>
        /// 0x0FFFFFFF mirrors the native member that keeps the C enum 32 bits wide; the int base
        /// type fixes the size here anyway.
        /// </summary>
        DISPLAYCONFIG_MODE_INFO_TYPE_FORCE_UINT32 = 0x0FFFFFFF
    }

    public enum DISPLAYCONFIG_PIXELFORMAT : int
    {
        DISPLAYCONFIG_PIXELFORMAT_8BPP = 0x00000001,
        DISPLAYCONFIG_PIXELFORMAT_16BPP = 0x00000002,
        DISPLAYCONFIG_PIXELFORMAT_24BPP = 0x00000003,
        DISPLAYCONFIG_PIXELFORMAT_32BPP = 0x00000004,
        DISPLAYCONFIG_PIXELFORMAT_NONGDI = 0x00000005,
        DISPLAYCONFIG_PIXELFORMAT_FORCE_UINT32 = 0x0FFFFFFF
    }

    public enum DISPLAYCONFIG_ROTATION : int
    {
        DISPLAYCONFIG_ROTATION_IDENTITY = 1,
        DISPLAYCONFIG_ROTATION_ROTATE90 = 2,
        DISPLAYCONFIG_ROTATION_ROTATE180 = 3,
        DISPLAYCONFIG_ROTATION_ROTATE270 = 4,
        DISPLAYCONFIG_ROTATION_FORCE_UINT32 = 0x0FFFFFFF,
    }

    public enum DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY : int
    {
        /// <summary>
        /// -1 needs a signed base type, which is why this enum is int.
        /// </summary>
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_OTHER = -1,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HD15 = 0,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DVI = 4,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HDMI = 5,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_LVDS = 6,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EXTERNAL = 10,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EMBEDDED = 11,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_FORCE_UINT32 = 0x0FFFFFFF
    }

    public enum DISPLAYCONFIG_SCALING : int
    {
        DISPLAYCONFIG_SCALING_IDENTITY = 1,
        DISPLAYCONFIG_SCALING_CENTERED = 2,
        DISPLAYCONFIG_SCALING_STRETCHED = 3,
        DISPLAYCONFIG_SCALING_ASPECTRATIOCENTEREDMAX = 4,
        DISPLAYCONFIG_SCALING_CUSTOM = 5,
        DISPLAYCONFIG_SCALING_PREFERRED = 128,
        DISPLAYCONFIG_SCALING_FORCE_UINT32 = 0x0FFFFFFF
    }

    public enum DISPLAYCONFIG_SCANLINE_ORDERING : int
    {
        DISPLAYCONFIG_SCANLINE_ORDERING_UNSPECIFIED = 0,
        DISPLAYCONFIG_SCANLINE_ORDERING_PROGRESSIVE = 1,
        DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED = 2,
        /// <summary>
        /// Shares the value 2 with INTERLACED, so turning 2 back into a name may yield either
        /// member.
        /// </summary>
        DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED_UPPERFIELDFIRST = DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED,
        DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED_LOWERFIELDFIRST = 3,
        DISPLAYCONFIG_SCANLINE_ORDERING_FORCE_UINT32 = 0x0FFFFFFF
    }

    internal struct DISPLAYCONFIG_2DREGION
    {
        uint cx;
        uint cy;
    }

    public struct DISPLAYCONFIG_MODE_INFO
    {
        /// <summary>
        /// Size traced from the fields: 4 (infoType) + 4 (id) + 8 (LUID) + 48 (union) = 64 bytes,
        /// with the union at offset 16, already aligned for its ulong.
        /// </summary>
        DISPLAYCONFIG_MODE_INFO_TYPE infoType;
        //以下为 DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE 必用字段
        uint id;
        LUID adapterId;
        DISPLAYCONFIG_TARGET_SOURCE_MODE_UNION union;
    }



    public struct DISPLAYCONFIG_PATH_INFO
    {
        DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
        DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
        uint flags;
    }

    public struct DISPLAYCONFIG_PATH_SOURCE_INFO
    {
        LUID adapterId;
        uint id;
        uint modeInfoIdx;
        uint statusFlags;
    }

    public struct DISPLAYCONFIG_PATH_TARGET_INFO
    {
        LUID adapterId;
        uint id;
        uint modeInfoIdx;
        DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
        DISPLAYCONFIG_ROTATION rotation;
        DISPLAYCONFIG_SCALING scaling;
        /// <summary>
        /// Kept as a numerator/denominator pair, so a rate such as 60000/1001 gives about 59.94 Hz
        /// without rounding.
        /// </summary>
        DISPLAYCONFIG_RATIONAL refreshRate; // 刷新率(=VSync), in Hertz
        DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering; //扫描线排序
        /// <summary>
        /// Default marshalling turns bool into a 4-byte Win32 BOOL, which keeps statusFlags at its
        /// native offset.
        /// </summary>
        bool targetAvailable; //已过时，该值始终为TRUE
        uint statusFlags;
    }

    public struct DISPLAYCONFIG_RATIONAL
    {
        uint Numerator;
        uint Denominator;
    }

    /// <summary>
    /// Windows vista display options.
    /// </summary>
    public enum EDisplayState : int
    {
        NONE = 0,
        PC_SCREEN_ONLY = 1,
        DUPLICATE = 2,
        EXTEND = 3,
        SECOND_SCREEN_ONLY = 4,
    }

    public struct LUID
    {
        uint LowPart;
        uint HighPart;
    }

    internal struct DISPLAYCONFIG_SOURCE_MODE
    {
        uint width;
        uint height;
        DISPLAYCONFIG_PIXELFORMAT pixelFormat;
        POINTL position; //POINT in wingdi.h
    }
    internal struct DISPLAYCONFIG_TARGET_MODE
    {
        DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetVideoSignalInfo;
    }

    /// <summary>
    /// Both members start at offset 0, and Size = 48 is the larger of the two.
    /// DISPLAYCONFIG_TARGET_MODE needs 8 (pixelRate) + 16 (two rationals) + 16 (two regions) + 4 +
    /// 4 = 48 bytes, while DISPLAYCONFIG_SOURCE_MODE needs 4 + 4 + 4 + 8 = 20.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 48)]
    public struct DISPLAYCONFIG_TARGET_SOURCE_MODE_UNION
    {
        [FieldOffset(0)]
        DISPLAYCONFIG_TARGET_MODE targetMode;
        [FieldOffset(0)]
        DISPLAYCONFIG_SOURCE_MODE sourceMode;
    }

    public enum DISPLAYCONFIG_TOPOLOGY_ID : uint
    {
        DISPLAYCONFIG_TOPOLOGY_INTERNAL = 0x00000001,
        DISPLAYCONFIG_TOPOLOGY_CLONE = 0x00000002,
        DISPLAYCONFIG_TOPOLOGY_EXTEND = 0x00000004,
        DISPLAYCONFIG_TOPOLOGY_EXTERNAL = 0x00000008,
        /// <summary>
        /// 0xFFFFFFFF does not fit in int, so this enum uses a uint base, unlike its neighbours.
        /// </summary>
        DISPLAYCONFIG_TOPOLOGY_FORCE_UINT32 = 0xFFFFFFFF
    }

    internal struct DISPLAYCONFIG_VIDEO_SIGNAL_INFO
    {
        ulong pixelRate;
        DISPLAYCONFIG_RATIONAL hSyncFreq;
        DISPLAYCONFIG_RATIONAL vSyncFreq;
        DISPLAYCONFIG_2DREGION activeSize;
        DISPLAYCONFIG_2DREGION totalSize;
        uint videoStandard;
        DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;
    }

    internal struct POINTL
    {
        uint x;
        uint y;
    }
}
