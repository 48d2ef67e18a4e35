/*
 * These are hand-declared COM interop types for driving Excel: Application hands out Workbooks,
 * whose Open returns a Workbook that can be saved with SaveAs and then closed, after which
 * Application.Quit ends the instance. Each type carries TypeIdentifier, so the runtime treats it
 * as equivalent to the interop type with the same GUID or scope and name. That is why only the
 * members this program calls need to be declared. The enums hold Excel's own constant values, and
 * the only file format value declared is xlCSV.
 */
namespace Excel {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The default member is named _Default, but that member is not declared on this interface.
    /// </summary>
    [System.Reflection.DefaultMember("_Default")]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface Workbooks : System.Collections.IEnumerable {
        
        /// <summary>
        /// Open's 15 parameters sit at unmanaged positions 0 to 14, so LCIDConversion(15) appends
        /// the locale ID as argument 16, after CorruptLoad. The object parameters are marshaled as
        /// VARIANTs, and MethodImpl marks the body as supplied by the runtime's COM layer.
        /// </summary>
        [DispId(1923)]
        [LCIDConversionAttribute(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        Workbook Open([In] [MarshalAs(UnmanagedType.BStr)] string Filename, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object UpdateLinks, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object ReadOnly, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Format, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Password, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Origin, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Delimiter, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Editable, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Notify, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Converter, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object AddToMru, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Local, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
    }
    
    /// <summary>
    /// The enum values below follow Excel's constants, not declaration order, so a value must never
    /// be renumbered to match its position.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Excel.XlCorruptLoad")]
    public enum XlCorruptLoad {
        
        // xlNormalLoad
        xlNormalLoad = 0,
        
        // xlRepairFile
        xlRepairFile = 1,
        
        // xlExtractData
        xlExtractData = 2,
    }
    
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Excel.XlPlatform")]
    public enum XlPlatform {
        
        // xlMacintosh
        xlMacintosh = 1,
        
        // xlMSDOS
        xlMSDOS = 3,
        
        // xlWindows
        xlWindows = 2,
    }
    
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Excel.XlSaveAsAccessMode")]
    public enum XlSaveAsAccessMode {
        
        // xlExclusive
        xlExclusive = 3,
        
        // xlNoChange
        xlNoChange = 1,
        
        // xlShared
        xlShared = 2,
    }
    
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Excel.XlSaveConflictResolution")]
    public enum XlSaveConflictResolution {
        
        // xlLocalSessionChanges
        xlLocalSessionChanges = 2,
        
        // xlOtherSessionChanges
        xlOtherSessionChanges = 3,
        
        // xlUserResolution
        xlUserResolution = 1,
    }
    
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Excel.XlUpdateLinks")]
    public enum XlUpdateLinks {
        
        // xlUpdateLinksUserSetting
        xlUpdateLinksUserSetting = 1,
        
        // xlUpdateLinksNever
        xlUpdateLinksNever = 2,
        
        // xlUpdateLinksAlways
        xlUpdateLinksAlways = 3,
    }
    
    /// <summary>
    /// Workbook repeats this GUID, so both names refer to one COM interface.
    /// </summary>
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface _Workbook {
        
        /// <summary>
        /// With three parameters, LCIDConversion(3) places the locale ID as the fourth unmanaged
        /// argument.
        /// </summary>
        [DispId(277)]
        [LCIDConversionAttribute(3)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Close([In] [Optional] [MarshalAs(UnmanagedType.Struct)] object SaveChanges, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Filename, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);

        /// <summary>
        /// SaveAs has twelve parameters, so the locale ID goes in at position 12. AccessMode is a
        /// typed enum rather than a VARIANT, so omitting it sends xlNoChange, which is 1.
        /// </summary>
        [DispId(1925)]
        [LCIDConversionAttribute(12)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SaveAs([In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Filename, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object FileFormat, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Password, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object ReadOnlyRecommended, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object CreateBackup, [In] [Optional] [DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object ConflictResolution, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object AddToMru, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object TextCodepage, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object TextVisualLayout, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Local);
    }

    /// <summary>
    /// The running Excel instance, created by CLSID in ExcelImporter. Declared as a dispatch
    /// interface, so calls go by DispId and no vtable order has to be reproduced here.
    /// </summary>
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface Application {
        
        /// <summary>
        /// DispId 572 is the dispatch ID of Excel's Workbooks property. A wrong ID here would fail
        /// at call time, not at compile time.
        /// </summary>
        [DispId(572)]
        Workbooks Workbooks {
            // The getter's result is marshaled as a COM interface pointer and wrapped as the
            // Workbooks interface declared above.
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// This calls Excel's Quit through dispatch ID 302.
        /// </summary>
        [DispId(302)]
        void Quit();
    }

    /// <summary>
    /// The workbook returned by Workbooks.Open; Close and SaveAs are reached through _Workbook.
    /// </summary>
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface Workbook : _Workbook {
    }

    /// <summary>
    /// Only the CSV constant, 6, is declared, so any other format has to be passed as a raw number.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Excel.XlFileFormat")]
    public enum XlFileFormat {
        
        // xlCSV
        xlCSV = 6,
    }
}
