namespace WinRT.GenericTypeInstantiations
{
    internal static partial class Windows_Foundation_AsyncOperationProgressHandler_2_Microsoft_Management_Deployment_RepairResult__Microsoft_Management_Deployment_RepairProgress
    {
        /// <summary>
        /// Callers invoke this only to force the static initializer below to run. The returned
        /// value matters less than the fact that Init has completed before any marshalling of this
        /// delegate type happens.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// A static property initializer runs Init once per type, and the runtime guards that with
        /// the type's static constructor lock. Concurrent first callers therefore never see the
        /// helpers half registered.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// Native code calls this entry point directly through a function pointer with the stdcall
        /// convention. Its signature must keep matching the ABI slot exactly: an int HRESULT
        /// return, the delegate's this pointer, the async info pointer, and the progress struct
        /// passed by value.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_Invoke(nint thisPtr, nint asyncInfo, global::Microsoft.Management.Deployment.RepairProgress progressInfo)
        {
            // The async operation type must be initialized before FromAbi below wraps asyncInfo.
            // If this runs later, the first progress callback could try to build a wrapper for an
            // interface whose helpers are not yet registered.
            global::WinRT.GenericTypeInstantiations.Windows_Foundation_IAsyncOperationWithProgress_2_Microsoft_Management_Deployment_RepairResult__Microsoft_Management_Deployment_RepairProgress.EnsureInitialized();
            // Exceptions must not propagate out of an UnmanagedCallersOnly method, because they
            // cannot unwind into the native caller. Every failure below is turned into an HRESULT
            // instead.
            try
            {
                // The progress value is handed over unchanged, since the struct is used as both
                // the managed and the ABI type in the generic arguments. Only asyncInfo needs
                // converting from a raw pointer into a managed IAsyncOperationWithProgress
                // wrapper.
                global::ABI.Windows.Foundation.AsyncOperationProgressHandlerMethods<global::Microsoft.Management.Deployment.RepairResult, nint, global::Microsoft.Management.Deployment.RepairProgress, global::Microsoft.Management.Deployment.RepairProgress>.Abi_Invoke(thisPtr, global::WinRT.MarshalInterface<global::Windows.Foundation.IAsyncOperationWithProgress<global::Microsoft.Management.Deployment.RepairResult, global::Microsoft.Management.Deployment.RepairProgress>>.FromAbi(asyncInfo), progressInfo);
            }
            catch (global::System.Exception __exception__)
            {
                // Error info is set before the code is computed so that the native side can
                // retrieve the message and details along with the HRESULT. Swapping these two
                // lines would not change the code, but the error info would have to stay on the
                // thread until the caller reads it.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                // This result is a failing HRESULT derived from the exception, so the native
                // caller sees a failure rather than success.
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
            // Zero is S_OK, and it tells the caller that the progress handler completed normally.
            return 0;
        }

    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Microsoft_Management_Deployment_PackageVersionId
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterable of PackageVersionId, so that the RCW
        /// helper is registered on first use.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// This registers the native-to-managed helper for iterables of PackageVersionId. It is
        /// unsafe because it passes the address of a static method as a function pointer.
        /// </summary>
        private static unsafe bool Init()
        {
            // The element ABI type is nint because each PackageVersionId crosses the boundary as
            // an interface pointer. Passing &First wires the iterable's only method into the
            // shared enumerable marshalling code.
            global::ABI.System.Collections.Generic.IEnumerableMethods<global::Microsoft.Management.Deployment.PackageVersionId, nint>.InitRcwHelper(&First);
            // Returning true lets the Initialized property record that registration has finished.
            // The value itself carries no other meaning.
            return true;
        }
        /// <summary>
        /// The property initializer guarantees that Init runs exactly once, the first time the type
        /// is touched.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_AsyncOperationProgressHandler_2_Microsoft_Management_Deployment_DownloadResult__Microsoft_Management_Deployment_PackageDownloadProgress
    {
        /// <summary>
        /// Callers invoke this only to force the static initializer below to run before this
        /// download progress delegate type is marshalled.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// The static property initializer runs Init once per type, under the runtime's type
        /// initialization lock.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// Native code calls this directly with the stdcall convention. The parameters must keep
        /// matching the ABI slot for a progress handler that receives PackageDownloadProgress by
        /// value.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_Invoke(nint thisPtr, nint asyncInfo, global::Microsoft.Management.Deployment.PackageDownloadProgress progressInfo)
        {
            // The download async operation type must be initialized before FromAbi wraps asyncInfo
            // below. Otherwise the first progress report could reach an interface whose helpers
            // have not yet been registered.
            global::WinRT.GenericTypeInstantiations.Windows_Foundation_IAsyncOperationWithProgress_2_Microsoft_Management_Deployment_DownloadResult__Microsoft_Management_Deployment_PackageDownloadProgress.EnsureInitialized();
            // No exception may cross back into native code, so every failure is converted to an
            // HRESULT.
            try
            {
                // The PackageDownloadProgress struct is passed through as is, because its managed
                // and ABI types are the same. Only the async info pointer is wrapped.
                global::ABI.Windows.Foundation.AsyncOperationProgressHandlerMethods<global::Microsoft.Management.Deployment.DownloadResult, nint, global::Microsoft.Management.Deployment.PackageDownloadProgress, global::Microsoft.Management.Deployment.PackageDownloadProgress>.Abi_Invoke(thisPtr, global::WinRT.MarshalInterface<global::Windows.Foundation.IAsyncOperationWithProgress<global::Microsoft.Management.Deployment.DownloadResult, global::Microsoft.Management.Deployment.PackageDownloadProgress>>.FromAbi(asyncInfo), progressInfo);
            }
            catch (global::System.Exception __exception__)
            {
                // Error info is recorded for the current thread before the code is returned, so
                // the native caller can read the details behind the failure.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                // This returns a failing HRESULT mapped from the exception instead of letting the
                // exception escape.
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
            // Zero signals S_OK to the native caller.
            return 0;
        }

    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_Documentation
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of Documentation.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // Documentation items cross the boundary as interface pointers, so the ABI type is
            // nint. Both get_Current and GetMany must be registered together, because the shared
            // enumerator code uses both.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.Documentation, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_System_ProcessorArchitecture
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of ProcessorArchitecture.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // ProcessorArchitecture is an enum with the same layout on both sides, so it serves as
            // its own ABI type here, unlike the reference types below that use nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Windows.System.ProcessorArchitecture, global::Windows.System.ProcessorArchitecture>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_PackageCatalogReference
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of PackageCatalogReference.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // PackageCatalogReference crosses the boundary as an interface pointer, so the ABI
            // type is nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.PackageCatalogReference, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_String
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of strings.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // Strings cross the boundary as string handles, which is why the ABI type here is nint
            // rather than string.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<string, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_PackageAgreement
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of PackageAgreement.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // PackageAgreement crosses the boundary as an interface pointer, so the ABI type is
            // nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.PackageAgreement, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_PackageInstallerInstalledStatus
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of PackageInstallerInstalledStatus.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // Each element crosses the boundary as an interface pointer, so the ABI type is nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.PackageInstallerInstalledStatus, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_MatchResult
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of MatchResult.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // MatchResult crosses the boundary as an interface pointer, so the ABI type is nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.MatchResult, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_InstalledStatus
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of InstalledStatus.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // InstalledStatus crosses the boundary as an interface pointer, so the ABI type is
            // nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.InstalledStatus, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_PackageMatchFilter
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of PackageMatchFilter.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // PackageMatchFilter crosses the boundary as an interface pointer, so the ABI type is
            // nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.PackageMatchFilter, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_SourceAgreement
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of SourceAgreement.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // SourceAgreement crosses the boundary as an interface pointer, so the ABI type is
            // nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.SourceAgreement, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_Icon
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of Icon.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // Icon crosses the boundary as an interface pointer, so the ABI type is nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.Icon, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Microsoft_Management_Deployment_PackageVersionId
    {
        /// <summary>
        /// Callers invoke this before marshalling an iterator of PackageVersionId. It is separate
        /// from the iterable registration above, because an iterable and its iterator are distinct
        /// interfaces with their own helpers.
        /// </summary>
        public static bool EnsureInitialized() => Initialized;
        private static unsafe bool Init()
        {
            // PackageVersionId crosses the boundary as an interface pointer, so the ABI type is
            // nint.
            global::ABI.System.Collections.Generic.IEnumeratorMethods<global::Microsoft.Management.Deployment.PackageVersionId, nint>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }
        /// <summary>
        /// The property initializer runs Init once, on first access to this type.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The result of a request to add a package catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.AddPackageCatalogStatus>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 786432u)]
    public enum AddPackageCatalogStatus
    {
        /// <summary>
        /// Adding the catalog succeeded.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Group policy inhibited adding the catalog.
        /// </summary>
        GroupPolicyError = 1,
        /// <summary>
        /// The catalog was added, but had errors to be aware of.
        /// </summary>
        CatalogError = 2,
        /// <summary>
        /// An unexpected error occurred trying to add the catalog.
        /// </summary>
        InternalError = 3,
        /// <summary>
        /// The options for adding the catalog did not have the necessary information.
        /// </summary>
        InvalidOptions = 4,
        /// <summary>
        /// Permissions inhibited adding the catalog.
        /// </summary>
        AccessDenied = 5,
        /// <summary>
        /// Authentication failure has caused add package catalog to fail.
        /// </summary>
        AuthenticationError = 6,
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The method used to authenticate against an endpoint.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.AuthenticationMode>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 655360u)]
    public enum AuthenticationMode
    {
        /// <summary>
        /// Allows user prompting.
        /// </summary>
        Interactive = 0,
        /// <summary>
        /// Attempt silent authentication, but allow for fallback to interactive.
        /// </summary>
        SilentPreferred = 1,
        /// <summary>
        /// Allows silent authentication only.
        /// </summary>
        Silent = 2,
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The type of authentication support offered by the source.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.AuthenticationType>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 655360u)]
    public enum AuthenticationType
    {
        /// <summary>
        /// Authentication type unknown. This is an error state.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// No authentication supported.
        /// </summary>
        None = 1,
        /// <summary>
        /// Microsoft Entra ID authentication.
        /// </summary>
        MicrosoftEntraId = 2,
        /// <summary>
        /// Microsoft Entra ID authentication for Azure Blob Storage.
        /// </summary>
        MicrosoftEntraIdForAzureBlobStorage = 3,
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The status of the CheckInstalledStatus request result.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.CheckInstalledStatusResultStatus>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 327680u)]
    public enum CheckInstalledStatusResultStatus
    {
        /// <summary>
        /// Status Ok.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// An unexpected error occurred.
        /// </summary>
        InternalError = 1,
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Represents the result value of comparing two things.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.CompareResult>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 131072u)]
    public enum CompareResult
    {
        /// <summary>
        /// An unknown result from comparing two things.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The first value is less than the second.
        /// </summary>
        Lesser = 1,
        /// <summary>
        /// The values are equal.
        /// </summary>
        Equal = 2,
        /// <summary>
        /// The first value is greater than the second.
        /// </summary>
        Greater = 3,
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The behaviors that can be configured when connecting to a source.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.CompositeSearchBehavior>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 65536u)]
    public enum CompositeSearchBehavior
    {
        /// <summary>
        /// Search only in local catalogs.
        /// </summary>
        LocalCatalogs = 0,
        /// <summary>
        /// Search remote catalogs. Packages from remote sources will be returned. Packages from local catalogs will not be returned.
        /// </summary>
        RemotePackagesFromRemoteCatalogs = 1,
        /// <summary>
        /// Search remote sources. Packages from both remote and local sources will be returned.
        /// </summary>
        RemotePackagesFromAllCatalogs = 2,
        /// <summary>
        /// Search all connected sources.
        /// </summary>
        AllCatalogs = 3,
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The status of the ConnectAsync request result.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.ConnectResultStatus>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 65536u)]
    public enum ConnectResultStatus
    {
        /// <summary>
        /// Status Ok.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Connection failed due to an internal catalog connection error.
        /// </summary>
        CatalogError = 1,
        /// <summary>
        /// Connection failed, specified agreements were not accepted.
        /// </summary>
        SourceAgreementsNotAccepted = 2,
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The status of the Download request result.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.DownloadResultStatus>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 458752u)]
    public enum DownloadResultStatus
    {
        /// <summary>
        /// The Download was started successfully.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Group policy inhibited downloading a matching package installer.
        /// </summary>
        BlockedByPolicy = 1,
        /// <summary>
        /// The package catalogs reported errors that inhibited further downloading.
        /// </summary>
        CatalogError = 2,
        /// <summary>
        /// An unexpected error occurred trying to download the matching package installer.
        /// </summary>
        InternalError = 3,
        /// <summary>
        /// The options for downloading the install did not include necessary information.
        /// </summary>
        InvalidOptions = 4,
        /// <summary>
        /// The download from the catalog reported an error.
        /// </summary>
        DownloadError = 5,
        /// <summary>
        /// The manifest from the catalog reported an error.
        /// </summary>
        ManifestError = 6,
        /// <summary>
        /// The package has no installers applicable to the current machine.
        /// </summary>
        NoApplicableInstallers = 7,
        /// <summary>
        /// The package agreements in the source were not agreed to.
        /// </summary>
        PackageAgreementsNotAccepted = 8,
    }
}



namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The status of the edit request result.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.EditPackageCatalogStatus>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 1835008u)]
    public enum EditPackageCatalogStatus
    {
        /// <summary>
        /// Editing the catalog succeeded.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Group policy inhibited editing the catalog.
        /// </summary>
        GroupPolicyError = 1,
        /// <summary>
        /// The package catalog could not be edited.
        /// </summary>
        CatalogError = 2,
        /// <summary>
        /// An unexpected error occurred trying to edit the catalog.
        /// </summary>
        InternalError = 3,
        /// <summary>
        /// Permissions inhibited editing the catalog.
        /// </summary>
        AccessDenied = 4,
        /// <summary>
        /// The options for editing the catalog did not have the necessary information.
        /// </summary>
        InvalidOptions = 5,
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The different types of elevation requirement scenarios.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.ElevationRequirement>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 393216u)]
    public enum ElevationRequirement
    {
        /// <summary>
        /// Unknown elevation code.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Install process requires elevation.
        /// </summary>
        ElevationRequired = 1,
        /// <summary>
        /// Install process must not be run elevated.
        /// </summary>
        ElevationProhibited = 2,
        /// <summary>
        /// Install process will elevate itself.
        /// </summary>
        ElevatesSelf = 3,
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The status of the FindPackages request result.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.EnumTypeDetails<global::Microsoft.Management.Deployment.FindPackagesResultStatus>))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 65536u)]
    public enum FindPackagesResultStatus
    {
        /// <summary>
        /// Status Ok.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Group policy inhibited the search.
        /// </summary>
        BlockedByPolicy = 1,
        /// <summary>
        /// The package catalog could not be properly searched.
        /// </summary>
        CatalogError = 2,
        /// <summary>
        /// An unexpected error occurred trying to complete the search.
        /// </summary>
        InternalError = 3,
        /// <summary>
        /// The options for the search did not have the necessary information.
        /// </summary>
        InvalidOptions = 4,
        /// <summary>
        /// Authentication failure has caused find packages to fail.
        /// </summary>
        AuthenticationError = 5,
        /// <summary>
        /// Permissions inhibited searching the packages.
        /// </summary>
        AccessDenied = 6,
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Options for adding a package catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("C842F9DA-E721-5CDC-938D-4EE84B1EAF68")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IAddPackageCatalogOptions))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 786432u)]
    internal interface IAddPackageCatalogOptions
    {
        /// <summary>
        /// Gets or sets the custom header to specify authentication information on requests related to this source/catalog.
        /// </summary>
        public string CustomHeader { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether gets or sets whether or not this source should be used only if it is specified, or if it should be part of the default set.
        /// </summary>
        public bool Explicit { get; set; }
        /// <summary>
        /// Gets or sets the value for the name of the index that will be added.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the value for the URI of the index to add.
        /// </summary>
        public string SourceUri { get; set; }
        /// <summary>
        /// Gets or sets the package catalog trust level.
        /// </summary>
        public global::Microsoft.Management.Deployment.PackageCatalogTrustLevel TrustLevel { get; set; }
        /// <summary>
        /// Gets or sets the value for the type of source being added.
        /// </summary>
        public string Type { get; set; }
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Additional options for adding a package catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("EB07D729-B65E-5DF0-BA9D-05DC506FB893")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IAddPackageCatalogOptions2))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 1900544u)]
    internal interface IAddPackageCatalogOptions2
    {
        /// <summary>
        /// Gets or sets the priority value. A lower value has higher priority.
        /// The value can be used to break ties in search results.
        /// </summary>
        public int Priority { get; set; }
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The result of a request to add a package catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("0119C87A-CF30-5208-A204-2C5339D3063F")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IAddPackageCatalogResult))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 786432u)]
    internal interface IAddPackageCatalogResult
    {
        /// <summary>
        /// Gets the extended error code with details about a failure to add a catalog.
        /// </summary>
        public global::System.Exception ExtendedErrorCode { get; }
        /// <summary>
        /// Gets the status of adding a catalog.
        /// </summary>
        public global::Microsoft.Management.Deployment.AddPackageCatalogStatus Status { get; }
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The result containing the status and value for whether a key needs to be installed.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("0D7F2E40-647A-5996-AC36-A0786751DD4F")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.ICheckInstalledStatusResult))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 327680u)]
    internal interface ICheckInstalledStatusResult
    {
        /// <summary>
        /// Gets a value indicating the status of the CheckInstalledStatus API execution.
        /// </summary>
        public global::Microsoft.Management.Deployment.CheckInstalledStatusResultStatus Status { get; }
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The result of a connection request.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("7E9BD693-9A94-5EC9-8EAF-70A8156B873D")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IConnectResult))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 65536u)]
    internal interface IConnectResult
    {
        /// <summary>
        /// Gets a value indicating the status of the connection request.
        /// </summary>
        public global::Microsoft.Management.Deployment.ConnectResultStatus Status { get; }
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The result of a connection request.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("ABAF2609-EE22-5BB0-B1E4-A390EEC631FC")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IConnectResult2))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 720896u)]
    internal interface IConnectResult2
    {
        /// <summary>
        /// Gets the extended error code with details about a failure to complete a connection.
        /// </summary>
        public global::System.Exception ExtendedErrorCode { get; }
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Options for creating a composite catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("21ABAA76-089D-51C5-A745-C85EEFE70116")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.ICreateCompositePackageCatalogOptions))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 65536u)]
    internal interface ICreateCompositePackageCatalogOptions
    {
        /// <summary>
        /// Gets or sets a value indicating the preferred state behavior when doing search on a catalog created using these options.
        /// </summary>
        public global::Microsoft.Management.Deployment.CompositeSearchBehavior CompositeSearchBehavior { get; set; }
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Options for creating a composite catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("8C8FD1BD-8F72-5863-9495-EF2CD5BC823C")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.ICreateCompositePackageCatalogOptions2))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 327680u)]
    internal interface ICreateCompositePackageCatalogOptions2
    {
        /// <summary>
        /// Gets or sets the package installed scope.
        /// </summary>
        public global::Microsoft.Management.Deployment.PackageInstallScope InstalledScope { get; set; }
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Contains documentation related to a package.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("2E8D35DD-7677-583C-836D-FF52EBBFF39A")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IDocumentation))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 393216u)]
    internal interface IDocumentation
    {
        /// <summary>
        /// Gets the document label for the URL.
        /// </summary>
        public string DocumentLabel { get; }
        /// <summary>
        /// Gets the URL for the documentation.
        /// </summary>
        public string DocumentUrl { get; }
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Options for downloading a package.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("94C92C4B-43F5-5CA3-BBBE-9F432C9546BC")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IDownloadOptions))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 458752u)]
    internal interface IDownloadOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether known package agreements should be accepted without user confirmation.
        /// This option is necessary when specifying a silent operation.
        /// </summary>
        public bool AcceptPackageAgreements { get; set; }
        /// <summary>
        /// Gets or sets whether or not to continue if the installer hash does not match.
        /// </summary>
        public bool AllowHashMismatch { get; set; }
        /// <summary>
        /// Gets or sets the architecture to filter the download to when checking available installers.
        /// </summary>
        public global::Windows.System.ProcessorArchitecture Architecture { get; set; }
        /// <summary>
        /// Gets or sets the data that can be logged or otherwise processed internally to provide telemetry on the operation.
        /// </summary>
        public string CorrelationData { get; set; }
        /// <summary>
        /// Gets or sets the directory the installers will be downloaded to.
        /// </summary>
        public string DownloadDirectory { get; set; }
        /// <summary>
        /// Gets or sets the installer type to prefer if the package provides a valid installer for that type.
        /// </summary>
        public global::Microsoft.Management.Deployment.PackageInstallerType InstallerType { get; set; }
        /// <summary>
        /// Gets or sets the installer locale to request.
        /// </summary>
        public string Locale { get; set; }
        /// <summary>
        /// Gets or sets the installer scope to prefer if the package provides a valid installer for that scope.
        /// </summary>
        public global::Microsoft.Management.Deployment.PackageInstallScope Scope { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether or not to skip package dependency handling.
        /// </summary>
        public bool SkipDependencies { get; set; }
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Options for downloading a package.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("AFD0D76C-0C4B-5413-A362-797D95596017")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IDownloadOptions3))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 851968u)]
    internal interface IDownloadOptions3
    {
        /// <summary>
        /// Gets or sets the platform to check against for hosted installers.
        /// </summary>
        public global::Microsoft.Management.Deployment.WindowsPlatform Platform { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether or not to allow skipping the Microsoft Store Terms of Transaction.
        /// </summary>
        public bool SkipMicrosoftStoreLicense { get; set; }
        
        /// <summary>
        /// Gets or sets the OS version to check against for hosted installers.
        /// </summary>
        public string TargetOSVersion { get; set; }
    }
}
namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The result containing the status of the download operation.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("024EC7BB-DA1A-5D15-B4D6-A33253269260")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IDownloadResult))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 458752u)]
    internal interface IDownloadResult
    {
        /// <summary>
        /// Gets the correlation data from the options.
        /// </summary>
        public string CorrelationData { get; }
        /// <summary>
        /// Gets the extended error code with additional failure information from the download.
        /// </summary>
        public global::System.Exception ExtendedErrorCode { get; }
        /// <summary>
        /// Gets the status of the download operation.
        /// </summary>
        public global::Microsoft.Management.Deployment.DownloadResultStatus Status { get; }
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Options for editing a package catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("81F2B672-266B-53C5-AA49-80EEBBDE344B")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptions))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 1835008u)]
    internal interface IEditPackageCatalogOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether gets or sets whether or not this source should be used only if it is specified, or if it should be part of the default set.
        /// </summary>
        public System.Nullable<bool> Explicit { get; set; }
        /// <summary>
        /// Gets or sets the value for the name of the package catalog that will be edited.
        /// </summary>
        public string Name { get; set; }
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Additional options for editing a package catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("571683FD-4F9E-501C-A460-D00CBB0D39A8")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptions2))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 1900544u)]
    internal interface IEditPackageCatalogOptions2
    {
        /// <summary>
        /// Gets or sets the priority value. A lower value has higher priority.
        /// The value can be used to break ties in search results.
        /// </summary>
        public System.Nullable<int> Priority { get; set; }
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The result of a request to edit a package catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("BC279BBB-92D2-5E34-96FE-D377396AD12A")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogResult))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 1835008u)]
    internal interface IEditPackageCatalogResult
    {
        /// <summary>
        /// Gets the extended error code with details about a failure to edit a catalog.
        /// </summary>
        public global::System.Exception ExtendedErrorCode { get; }
        /// <summary>
        /// Gets the status of editing a catalog.
        /// </summary>
        public global::Microsoft.Management.Deployment.EditPackageCatalogStatus Status { get; }
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Authentication account and mode to use for the catalog, if needed.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("E30AB203-7DF5-5B44-9218-2EE866F241A0")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IAuthenticationArguments))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 655360u)]
    internal interface IAuthenticationArguments
    {
        /// <summary>
        /// Gets or sets the authentication account. This will be used to select an account to authenticate as for the package catalog.
        /// </summary>
        public string AuthenticationAccount { get; set; }
        /// <summary>
        /// Gets or sets the authentication mode.
        /// </summary>
        public global::Microsoft.Management.Deployment.AuthenticationMode AuthenticationMode { get; set; }
    }
}

namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The authentication information for a catalog.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("986A1A9D-84E6-56DC-B195-3B640DD4470A")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.IAuthenticationInfo))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 655360u)]
    internal interface IAuthenticationInfo
    {
        /// <summary>
        /// Gets a value indicating the type of authentication offered by the catalog.
        /// </summary>
        public global::Microsoft.Management.Deployment.AuthenticationType AuthenticationType { get; }
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// Information for a catalog package.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("7ACEAB52-4735-53D5-8FD1-8CF7F64838DC")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.ICatalogPackage))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 65536u)]
    internal interface ICatalogPackage
    {
        /// <summary>
        /// Gets an ID for the catalog package.
        /// </summary>
        public string Id { get; }
        /// <summary>
        /// Gets a value indicating whether or not the package has a higher version available.
        /// </summary>
        public bool IsUpdateAvailable { get; }
        /// <summary>
        /// Gets the name of the package.
        /// </summary>
        public string Name { get; }
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The catalog package information available for all packages regardless if installed or not.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("80E88B39-088D-59A7-B168-0B5ADFF09C4D")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.ICatalogPackage3))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 1900544u)]
    internal interface ICatalogPackage3
    {
        /// <summary>
        /// Gets the priority of the source/catalog as configured by the user.
        /// If the catalog is a composite catalog, the value is the priority of the installed catalog.
        /// </summary>
        public System.Nullable<int> CatalogPriority { get; }
    }
}


namespace Microsoft.Management.Deployment
{
    /// <summary>
    /// The metadata of a catalog package.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Microsoft.Management.Deployment")]
    [global::System.Runtime.InteropServices.Guid("FFD4E24F-5ADD-5728-A9C0-D8803622A753")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.ICatalogPackageMetadata))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 393216u)]
    internal interface ICatalogPackageMetadata
    {
        /// <summary>
        /// Gets the package author's name.
        /// </summary>
        public string Author { get; }
        /// <summary>
        /// Gets the copyright name of the package.
        /// </summary>
        public string Copyright { get; }
        /// <summary>
        /// Gets the copyright URL of the package.
        /// </summary>
        public string CopyrightUrl { get; }
        /// <summary>
        /// Gets the package's description.
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// Gets a note or instructions to be displayed before installing the package.
        /// </summary>
        public string InstallationNotes { get; }
        /// <summary>
        /// Gets the package license.
        /// </summary>
        public string License { get; }
        /// <summary>
        /// Gets a URL to the package license.
        /// </summary>
        public string LicenseUrl { get; }
        /// <summary>
        /// Gets the locale of the metadata.
        /// </summary>
        public string Locale { get; }
        /// <summary>
        /// Gets the name of the package.
        /// </summary>
        public string PackageName { get; }
        /// <summary>
        /// Gets the URL for this package.
        /// </summary>
        public string PackageUrl { get; }
        /// <summary>
        /// Gets the privacy URL for the package.
        /// </summary>
        public string PrivacyUrl { get; }
        /// <summary>
        /// Gets the name of the package publisher.
        /// </summary>
        public string Publisher { get; }
        /// <summary>
        /// Gets the URL to the package publisher support.
        /// </summary>
        public string PublisherSupportUrl { get; }
        /// <summary>
        /// Gets the URL to the package publisher home page.
        /// </summary>
        public string PublisherUrl { get; }
        /// <summary>
        /// Gets the URL to the publisher's package purchase page.
        /// </summary>
        public string PurchaseUrl { get; }
        /// <summary>
        /// Gets the package release notes.
        /// </summary>
        public string ReleaseNotes { get; }
        /// <summary>
        /// Gets the URL to the package release notes.
        /// </summary>
        public string ReleaseNotesUrl { get; }
        /// <summary>
        /// Gets the package short description.
        /// </summary>
        public string ShortDescription { get; }
        /// <summary>
        /// Gets the package tags.
        /// </summary>
        public global::System.Collections.Generic.IReadOnlyList<string> Tags { get; }
    }
}
