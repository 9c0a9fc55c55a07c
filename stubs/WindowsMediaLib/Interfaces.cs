// Stand-in for the interfaces and enums of the WindowsMediaLib interop for the Windows Media
// Format SDK: profile manager, profile, stream configuration, writer and sample buffer.
using System;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    public enum AttrDataType
    {
        BOOL = 3,
    }

    [Flags]
    public enum SampleFlag
    {
        None = 0,
        CleanPoint = 1,
    }

    public enum WMVersion
    {
        V9_0 = 0x00090000,
    }

    /// <summary>
    /// A sample buffer handed out by IWMWriter.AllocateSample. It is a COM object: its owner
    /// releases it with Marshal.ReleaseComObject.
    /// </summary>
    [ComImport, Guid("E1CD3524-03D7-11D2-9EED-006097D2D7CF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INSSBuffer
    {
        void GetBuffer(out IntPtr ppdwBuffer);
        void GetLength(out int pdwLength);
    }

    public interface IWMProfileManager
    {
        void CreateEmptyProfile(WMVersion dwVersion, out IWMProfile ppProfile);
    }

    /// <summary>Implemented by the profile manager: the codecs and their formats.</summary>
    public interface IWMCodecInfo3
    {
        void GetCodecInfoCount(Guid guidType, out int pcCodecs);
        void GetCodecFormatCount(Guid guidType, int dwCodecIndex, out int pcFormat);
        void GetCodecFormat(Guid guidType, int dwCodecIndex, int dwFormatIndex, out IWMStreamConfig ppIStreamConfig);
        void SetCodecEnumerationSetting(Guid guidType, int dwCodecIndex, string pszName, AttrDataType Type, byte[] pValue, int dwSize);
    }

    public interface IWMProfile
    {
        void CreateNewStream(Guid guidStreamType, out IWMStreamConfig ppConfig);
        /// <summary>Adds a copy of the configuration; its stream number must be set and unused.</summary>
        void AddStream(IWMStreamConfig pConfig);
    }

    /// <summary>Stream configurations also implement IWMVideoMediaProps and IWMPropertyVault.</summary>
    public interface IWMStreamConfig
    {
        void SetStreamNumber(short wStreamNum);
        void SetConnectionName(string pwszInputName);
        void SetBitrate(int pdwBitrate);
        void SetBufferWindow(int msBufferWindow);
    }

    public interface IWMMediaProps
    {
        /// <summary>
        /// With pType null, sets pcbType to the size of the format block; otherwise fills pType,
        /// with a format block allocated for it (free it with WMUtils.FreeWMMediaType).
        /// </summary>
        void GetMediaType(AMMediaType pType, ref int pcbType);
        /// <summary>Copies the media type, including the format block.</summary>
        void SetMediaType(AMMediaType pType);
    }

    public interface IWMVideoMediaProps : IWMMediaProps
    {
        void SetMaxKeyFrameSpacing(long llTime);
        void SetQuality(short dwQuality);
    }

    public interface IWMInputMediaProps : IWMMediaProps
    {
    }

    public interface IWMPropertyVault
    {
        void SetProperty(string pszName, AttrDataType pType, byte[] pValue, int dwSize);
    }

    /// <summary>
    /// Input n takes the samples of the profile's n-th stream. WriteSample is valid between
    /// BeginWriting and EndWriting.
    /// </summary>
    public interface IWMWriter
    {
        void SetProfile(IWMProfile pProfile);
        void SetOutputFilename(string pwszFilename);
        void GetInputProps(int dwInputNum, out IWMInputMediaProps ppInput);
        void SetInputProps(int dwInputNum, IWMInputMediaProps pInput);
        void BeginWriting();
        void AllocateSample(int dwSampleSize, out INSSBuffer ppSample);
        void WriteSample(int dwInputNum, long cnsSampleTime, SampleFlag dwFlags, INSSBuffer pSample);
        void EndWriting();
    }

    /// <summary>Implemented by the writer.</summary>
    public interface IWMWriterAdvanced
    {
        void SetLiveSource(bool fIsLiveSource);
    }
}
