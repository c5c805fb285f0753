/*
 * Wraps a native Windows Runtime catalog object in a managed class. Each public member forwards to
 * a static helper in IPackageCatalogMethods and passes the interface reference held in _inner, so
 * no catalog data is kept on the managed side. Instances come either from FromAbi, which turns a
 * raw interface pointer into a wrapper, or from the internal constructor, which queries an
 * existing reference for the catalog interface. Equality and hashing compare native pointers
 * rather than managed identity. The runtime's two per-object dictionaries are created lazily with
 * a compare-exchange, and GetInterface answers COM interface queries by passing them to the native
 * object.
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

    [WindowsRuntimeType("Microsoft.Management.Deployment")]
    [WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.PackageCatalog))]
    [global::ABI.Microsoft.Management.Deployment.PackageCatalogRcwFactory]
    [ProjectedRuntimeClass(typeof(IPackageCatalog))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(WindowsPackageManagerContract), 65536U)]
    public sealed partial class PackageCatalog : ICustomQueryInterface, IWinRTObject, IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Native interface pointer behind this wrapper, taken from _inner. Equality and
        /// GetHashCode rely on it.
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

        private IObjectReference _objRef_global__Microsoft_Management_Deployment_IPackageCatalog
        {
            get
            {
                return _inner;
            }
        }

        public static unsafe PackageCatalog FromAbi(IntPtr thisPtr)
        {
            // A zero pointer maps to a null wrapper rather than a wrapper around nothing.
            if (thisPtr == default)
            {
                return null;
            }

            return MarshalInspectable<PackageCatalog>.FromAbi(thisPtr);
        }

        internal PackageCatalog(IObjectReference objRef)
        {
            // Queries objRef for the catalog interface by its IID and keeps the resulting
            // reference. Every forwarding member below calls through it.
            _inner = objRef.As(global::ABI.Microsoft.Management.Deployment.IPackageCatalogMethods.IID);
        }

        /// <summary>
        /// Hands back the native asynchronous operation as is. The work happens in native code, and
        /// this wrapper adds nothing to it.
        /// </summary>
        public unsafe Windows.Foundation.IAsyncOperation<global::Microsoft.Management.Deployment.FindPackagesResult> FindPackagesAsync(global::Microsoft.Management.Deployment.FindPackagesOptions options)
        {
            return global::ABI.Microsoft.Management.Deployment.IPackageCatalogMethods.FindPackagesAsync(_objRef_global__Microsoft_Management_Deployment_IPackageCatalog, options);
        }

        public unsafe global::Microsoft.Management.Deployment.FindPackagesResult FindPackages(global::Microsoft.Management.Deployment.FindPackagesOptions options)
        {
            return global::ABI.Microsoft.Management.Deployment.IPackageCatalogMethods.FindPackages(_objRef_global__Microsoft_Management_Deployment_IPackageCatalog, options);
        }

        public unsafe global::Microsoft.Management.Deployment.PackageCatalogInfo Info
        {
            get
            {
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogMethods.get_Info(_objRef_global__Microsoft_Management_Deployment_IPackageCatalog);
            }
        }

        public unsafe global::System.Boolean IsComposite
        {
            get
            {
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogMethods.get_IsComposite(_objRef_global__Microsoft_Management_Deployment_IPackageCatalog);
            }
        }
        private bool IsOverridableInterface(in Guid iid) => false;

        /// <summary>
        /// Compares native pointers, with null counting as pointer zero. Two null operands are
        /// equal, and two distinct wrappers around the same native pointer are equal as well.
        /// </summary>
        public static bool operator ==(PackageCatalog x, PackageCatalog y) => (x?.ThisPtr ?? default) == (y?.ThisPtr ?? default);
        public static bool operator !=(PackageCatalog x, PackageCatalog y) => !(x == y);
        public bool Equals(PackageCatalog other) => this == other;
        public override bool Equals(object obj) => obj is PackageCatalog o && this == o;
        /// <summary>
        /// Hashes the same pointer that == compares, so equal wrappers share a hash code.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();

        bool IWinRTObject.HasUnwrappableNativeObject => true;
        IObjectReference IWinRTObject.NativeObject => _inner;
        private ConcurrentDictionary<RuntimeTypeHandle, IObjectReference> MakeQueryInterfaceCache()
        {
            // Stores a new dictionary only if the field is still null. When two threads race, the
            // loser's dictionary is dropped and both return the one stored in the field.
            _ = Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }

        ConcurrentDictionary<RuntimeTypeHandle, IObjectReference> IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        private ConcurrentDictionary<RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            _ = Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }

        ConcurrentDictionary<RuntimeTypeHandle, object> IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();

        CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref Guid iid, out nint ppv)
        {
            ppv = default;
            // IInspectable is left to the runtime's default handling. IsOverridableInterface
            // always returns false here, so that IID is the only one skipped.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }
            // Any other IID is asked of the native object. A non-negative HRESULT means the object
            // supports the interface and ppv holds its pointer.
            if (((IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
