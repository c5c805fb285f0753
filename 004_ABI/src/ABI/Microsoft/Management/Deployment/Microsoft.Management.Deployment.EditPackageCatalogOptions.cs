/*
 * Lets EditPackageCatalogOptions instances cross the WinRT boundary, mapping managed objects to
 * interface pointers for the IEditPackageCatalogOptionsMethods IID and mapping pointers back.
 * Single values and arrays each have a reference-producing path and a raw-pointer path. Each path
 * pairs with a dispose call, and the work is delegated to the shared WinRT marshaling helpers.
 * Conversions from native pointers all go through FromAbi, and the nested attribute class gives
 * the runtime a way to construct the managed wrapper from an inspectable.
 */
using System;
using System.Runtime.CompilerServices;

namespace ABI.Microsoft.Management.Deployment
{
    /// <summary>
    /// EditorBrowsable Never keeps this helper struct out of IntelliSense. It has no fields and
    /// serves only as a holder of static marshaling methods.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct EditPackageCatalogOptions
    {
        /// <summary>
        /// Returns null for a null object. The reference is created for the interface IID with
        /// preferComInterface true and must be released with DisposeMarshaler.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.EditPackageCatalogOptions obj) { return obj is not null ? global::WinRT.MarshalInspectable<global::Microsoft.Management.Deployment.EditPackageCatalogOptions>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptionsMethods.IID, preferComInterface: true) : null; }
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.EditPackageCatalogOptions obj) { return global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj as object, global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptionsMethods.IID, preferComInterface: true); }
        /// <summary>
        /// Null yields a zero pointer.
        /// </summary>
        public static nint GetAbi(global::WinRT.IObjectReference value) { return value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default; }
        public static global::Microsoft.Management.Deployment.EditPackageCatalogOptions FromAbi(nint thisPtr) { return global::Microsoft.Management.Deployment.EditPackageCatalogOptions.FromAbi(thisPtr); }
        /// <summary>
        /// Null gives zero. A non-null object gets a reference that is detached and handed to the
        /// caller, who frees it with DisposeAbi.
        /// </summary>
        public static nint FromManaged(global::Microsoft.Management.Deployment.EditPackageCatalogOptions obj) => obj is not null ? CreateMarshaler2(obj).Detach() : default;
        public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogOptions>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.EditPackageCatalogOptions[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogOptions>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        /// <summary>
        /// Reads the length and data pointer out of a box without converting any element.
        /// </summary>
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogOptions>.GetAbiArray(box);
        public static global::Microsoft.Management.Deployment.EditPackageCatalogOptions[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogOptions>.FromAbiArray(box, FromAbi);
        /// <summary>
        /// Fills the caller's existing array from the box through FromAbi per element, whereas
        /// FromAbiArray allocates a new array.
        /// </summary>
        public static void CopyAbiArray(global::Microsoft.Management.Deployment.EditPackageCatalogOptions[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogOptions>.CopyAbiArray(array, box, FromAbi);
        public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.EditPackageCatalogOptions[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogOptions>.FromManagedArray(array, (o) => FromManaged(o));
        /// <summary>
        /// Releases a reference made by CreateMarshaler. The helper is typed on object, so no
        /// type-specific release is involved.
        /// </summary>
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogOptions>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogOptions>.DisposeMarshalerArray(array);
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class EditPackageCatalogOptionsRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Wraps the inspectable's ObjRef in a new managed EditPackageCatalogOptions.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Microsoft.Management.Deployment.EditPackageCatalogOptions(inspectable.ObjRef);

        /// <summary>
        /// Gives the attribute a public constructor with no arguments, so it can be applied without
        /// any.
        /// </summary>
        public EditPackageCatalogOptionsRcwFactoryAttribute() { }
    }
}
