/*
 * Wraps a native Windows Runtime event-argument object whose one data member, ServerCertificate,
 * is read from native code through the reference held in _inner. It follows the same wrapper
 * pattern as the catalog class. FromAbi or the internal constructor supplies the reference, and
 * equality compares native pointers. The runtime's two dictionaries are created lazily with a
 * compare-exchange, and interface queries other than IInspectable are passed to the native object.
 */
namespace Microsoft.Management.Deployment
{
    using ABI.Microsoft.Management.Deployment;
    using global::System;
    using global::System.Collections.Concurrent;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Runtime.InteropServices;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using global::WinRT;
    using global::WinRT.Interop;
    using global::Windows.Foundation;

    [WindowsRuntimeType("Microsoft.Management.Deployment")]
    [WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs))]
    [global::ABI.Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgsRcwFactory]
    [ProjectedRuntimeClass(typeof(IPackageCatalogConnectionValidationEventArgs))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(WindowsPackageManagerContract), 1900544U)]
    public sealed partial class PackageCatalogConnectionValidationEventArgs : ICustomQueryInterface, IWinRTObject, IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Native pointer from _inner, which ==, Equals and GetHashCode all compare.
        /// </summary>
        private nint ThisPtr
        {
            get
            {
                if (_inner is IObjectReference __inner)
                {
                    return __inner.ThisPtr;
                }

                return ((IWinRTObject)this).NativeObject.ThisPtr;
            }
        }

        private IObjectReference _objRef_global__Microsoft_Management_Deployment_IPackageCatalogConnectionValidationEventArgs
        {
            get
            {
                return _inner;
            }
        }

        public static unsafe PackageCatalogConnectionValidationEventArgs FromAbi(IntPtr thisPtr)
        {
            // A zero pointer yields null, so a missing native object never gets a wrapper.
            if (thisPtr == default)
            {
                return null;
            }

            return MarshalInspectable<PackageCatalogConnectionValidationEventArgs>.FromAbi(thisPtr);
        }

        internal PackageCatalogConnectionValidationEventArgs(IObjectReference objRef)
        {
            // Narrows objRef to the event-args interface. ServerCertificate reads through this
            // stored reference.
            _inner = objRef.As(global::ABI.Microsoft.Management.Deployment.IPackageCatalogConnectionValidationEventArgsMethods.IID);
        }

        public unsafe Windows.Security.Cryptography.Certificates.Certificate ServerCertificate
        {
            get
            {
                // Each read asks the native object again, because the certificate is not cached in
                // this wrapper.
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogConnectionValidationEventArgsMethods.get_ServerCertificate(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogConnectionValidationEventArgs);
            }
        }
        private bool IsOverridableInterface(in Guid iid) => false;

        /// <summary>
        /// Pointer comparison with null counted as pointer zero, so two null operands are equal and
        /// two wrappers over one native object are equal.
        /// </summary>
        public static bool operator ==(PackageCatalogConnectionValidationEventArgs x, PackageCatalogConnectionValidationEventArgs y) => (x?.ThisPtr ?? default) == (y?.ThisPtr ?? default);
        public static bool operator !=(PackageCatalogConnectionValidationEventArgs x, PackageCatalogConnectionValidationEventArgs y) => !(x == y);
        public bool Equals(PackageCatalogConnectionValidationEventArgs other) => this == other;
        public override bool Equals(object obj) => obj is PackageCatalogConnectionValidationEventArgs o && this == o;
        /// <summary>
        /// Built on the same pointer as ==, so wrappers that compare equal also hash equal.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();

        bool IWinRTObject.HasUnwrappableNativeObject => true;
        IObjectReference IWinRTObject.NativeObject => _inner;
        private ConcurrentDictionary<RuntimeTypeHandle, IObjectReference> MakeQueryInterfaceCache()
        {
            // Only the first compare-exchange stores its dictionary. A thread that loses the race
            // throws away its own and returns the stored one.
            _ = Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }

        ConcurrentDictionary<RuntimeTypeHandle, IObjectReference> IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        private ConcurrentDictionary<RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            // Same lazy pattern as the query-interface cache, keeping one type-data dictionary per
            // wrapper even under concurrent first access.
            _ = Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }

        ConcurrentDictionary<RuntimeTypeHandle, object> IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();

        CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref Guid iid, out nint ppv)
        {
            ppv = default;
            // Returning NotHandled for IInspectable lets the runtime answer that query itself.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }
            // Forwards the query to the native object. On success, shown by a non-negative
            // HRESULT, the interface pointer comes back in ppv.
            if (((IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
