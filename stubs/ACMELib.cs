// Stand-in for ACMELib, the interop assembly of the content catalog's COM server: its types
// declared as a type-library import declares them, with GUIDs of our own. There is no managed
// catalog behind them; creating ACMEmasterClass needs the real COM server on Windows.

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ACMELib
{
    [StructLayout(LayoutKind.Sequential)]
    public struct _ACMEGUIDplusVariant
    {
        public Guid guid;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public ushort[] variantKey;
    }

    public enum ACMEContentType
    {
        ACMEContentType_SDMenu = 1,
        ACMEContentType_HDMenu = 2,
        ACMEContentType_Smart3DMenu = 3,
        ACMEContentType_EllemexMovieWizard = 4
    }

    public enum ACMELicenseStatus
    {
        ACMELicenseStatus_Valid = 1
    }

    public enum ACMEContentAttribute
    {
        ACMEContentAttributeType_Smart3D = 1
    }

    public enum ACMEContentVariant
    {
        ACMEContentVariant_Smart3D = 1,
        ACMEContentVariant_Smart3DNoBG = 2
    }

    [ComImport, Guid("D682A08A-96C2-4E96-B40A-DD26AA13846E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IACMEmetaData
    {
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetItemByIdentifierUnicode([MarshalAs(UnmanagedType.LPWStr)] string identifier);
    }

    [ComImport, Guid("47FFD54C-DD6F-4E9B-AFE9-5C2A9A6617E9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IACMEcontentStatus
    {
        uint GetPackageStatus(uint packageId);
    }

    [ComImport, Guid("A9675F57-F33A-4A9D-AB3A-63EB7D045AD0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IACMEenumerateContent
    {
        void SetVariantIncludeFilter(uint index, ushort variant);

        void SetVariantExcludeFilter(uint index, ushort variant);

        void SetLicenseStatusFilter(ushort licenseStatus);

        void SetContentType(ACMEContentType contentType);

        void Reset();

        uint Remaining();

        _ACMEGUIDplusVariant NextOne();
    }

    [ComImport, Guid("354F39CC-75B9-4048-822D-1AFF6993B3C3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IACMEmaster
    {
        void SetGenerationAndVersion(ushort generation, ushort product);

        void SetLanguageCode([MarshalAs(UnmanagedType.LPWStr)] string languageCode);

        IACMEenumerateContent GetEnumerateContentInterface();

        IACMEcontentStatus GetContentStatusInterface();

        IACMEmetaData GetRootMetaDataInterface(ref _ACMEGUIDplusVariant guidPlus);
    }

    [ComImport, Guid("DA072FF5-B9A8-4696-B7FC-C9118D1E21E8"), ClassInterface(ClassInterfaceType.None)]
    public class ACMEmasterClass : IACMEmaster
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetGenerationAndVersion(ushort generation, ushort product);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SetLanguageCode([MarshalAs(UnmanagedType.LPWStr)] string languageCode);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IACMEenumerateContent GetEnumerateContentInterface();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IACMEcontentStatus GetContentStatusInterface();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IACMEmetaData GetRootMetaDataInterface(ref _ACMEGUIDplusVariant guidPlus);
    }
}
