/*
 * Moves the projected catalog class across the WinRT boundary as raw interface pointers and back,
 * singly or in arrays. Outgoing conversions create references to the interface named by its IID;
 * incoming ones call the projected class's FromAbi on each pointer. Nothing is cached between
 * calls, so correctness rests on the caller pairing each creation with its disposal member, for
 * example FromManaged with DisposeAbi.
 */
namespace ABI.Microsoft.Management.Deployment;

[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
public unsafe struct PackageCatalog
{
    /// <summary>
    /// Null short-circuits to a null reference. Otherwise a new reference for the catalog interface
    /// is created, and DisposeMarshaler must later release it.
    /// </summary>
    public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.PackageCatalog obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Microsoft.Management.Deployment.PackageCatalog>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Microsoft.Management.Deployment.IPackageCatalogMethods.IID, true) : default;
    public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.PackageCatalog obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, global::ABI.Microsoft.Management.Deployment.IPackageCatalogMethods.IID, true);
    public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default;
    /// <summary>
    /// Turns a native pointer into the managed object by deferring entirely to the projected class;
    /// FromAbiArray and CopyAbiArray use it for each element.
    /// </summary>
    public static global::Microsoft.Management.Deployment.PackageCatalog FromAbi(nint thisPtr) => global::Microsoft.Management.Deployment.PackageCatalog.FromAbi(thisPtr);
    /// <summary>
    /// Detach hands the pointer out of the temporary value so it outlives this call; null maps to a
    /// zero pointer instead.
    /// </summary>
    public static nint FromManaged(global::Microsoft.Management.Deployment.PackageCatalog obj) => obj is not null ? global::ABI.Microsoft.Management.Deployment.PackageCatalog.CreateMarshaler2(obj).Detach() : default;
    /// <summary>
    /// Builds one CreateMarshaler2 value per element; DisposeMarshalerArray releases them together.
    /// </summary>
    public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalog>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.PackageCatalog[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalog>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
    public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalog>.GetAbiArray(box);
    public static global::Microsoft.Management.Deployment.PackageCatalog[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalog>.FromAbiArray(box, global::ABI.Microsoft.Management.Deployment.PackageCatalog.FromAbi);
    public static void CopyAbiArray(global::Microsoft.Management.Deployment.PackageCatalog[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalog>.CopyAbiArray(array, box, global::ABI.Microsoft.Management.Deployment.PackageCatalog.FromAbi);
    public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.PackageCatalog[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalog>.FromManagedArray(array, (o) => FromManaged(o));
    public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
    public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalog>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalog>.DisposeMarshalerArray(array);
    /// <summary>
    /// Releases a single pointer handed out by FromManaged.
    /// </summary>
    public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
    public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
}
