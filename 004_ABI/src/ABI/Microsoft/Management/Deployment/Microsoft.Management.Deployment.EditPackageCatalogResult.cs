/*
 * Marshals EditPackageCatalogResult objects between managed code and WinRT interface pointers,
 * using the IEditPackageCatalogResultMethods IID. Outgoing values become owned references or
 * detached raw pointers, either singly or per array element. Each creation method has a dispose
 * counterpart the caller must invoke. Incoming pointers are turned into objects by the projected
 * class's FromAbi, which the array readers call for every element. The factory attribute builds
 * the managed wrapper when a native instance reaches managed code.
 */
using System;
using System.Runtime.CompilerServices;

namespace ABI.Microsoft.Management.Deployment
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct EditPackageCatalogResult
    {
        /// <summary>
        /// Gives a null reference for a null object. Otherwise it asks the helper for a reference
        /// to the interface IID, preferring the COM interface, and that reference must be released
        /// with DisposeMarshaler.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.EditPackageCatalogResult obj) { return obj is not null ? global::WinRT.MarshalInspectable<global::Microsoft.Management.Deployment.EditPackageCatalogResult>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogResultMethods.IID, preferComInterface: true) : null; }
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.EditPackageCatalogResult obj) { return global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj as object, global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogResultMethods.IID, preferComInterface: true); }
        public static nint GetAbi(global::WinRT.IObjectReference value) { return value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default; }
        /// <summary>
        /// Hands the pointer to the projected class's FromAbi, so single values and array elements
        /// are converted the same way.
        /// </summary>
        public static global::Microsoft.Management.Deployment.EditPackageCatalogResult FromAbi(nint thisPtr) { return global::Microsoft.Management.Deployment.EditPackageCatalogResult.FromAbi(thisPtr); }
        /// <summary>
        /// Returns zero for null. Otherwise the pointer is detached from a CreateMarshaler2 value
        /// and is owned by the caller until DisposeAbi.
        /// </summary>
        public static nint FromManaged(global::Microsoft.Management.Deployment.EditPackageCatalogResult obj) => obj is not null ? CreateMarshaler2(obj).Detach() : default;
        public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogResult>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.EditPackageCatalogResult[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogResult>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogResult>.GetAbiArray(box);
        /// <summary>
        /// Builds a new array by applying FromAbi to every pointer in the box.
        /// </summary>
        public static global::Microsoft.Management.Deployment.EditPackageCatalogResult[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogResult>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::Microsoft.Management.Deployment.EditPackageCatalogResult[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogResult>.CopyAbiArray(array, box, FromAbi);
        public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.EditPackageCatalogResult[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogResult>.FromManagedArray(array, (o) => FromManaged(o));
        /// <summary>
        /// Frees a reference created by CreateMarshaler.
        /// </summary>
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        /// <summary>
        /// Frees the per-element references held by a CreateMarshalerArray result.
        /// </summary>
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogResult>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.EditPackageCatalogResult>.DisposeMarshalerArray(array);
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        /// <summary>
        /// Frees the box produced by FromManagedArray.
        /// </summary>
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class EditPackageCatalogResultRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Builds a managed EditPackageCatalogResult around the inspectable's object reference.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Microsoft.Management.Deployment.EditPackageCatalogResult(inspectable.ObjRef);

        public EditPackageCatalogResultRcwFactoryAttribute() { }
    }
}
