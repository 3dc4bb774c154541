#if UNITY_ANDROID && PELVIVIO_NATIVEX_ENABLED
using NativeXPluginCsharpCombined;
#elif PELVIVIO_NATIVEX_ENABLED
using NativeXApiIOS;
#endif


using UnityEngine;

namespace Pelvivio.Advertising.NativeX
{
	internal enum NativeXStatus
	{
		Uninitialized,
		PendingInitialization,
		Initialized,
		InitializeFailed,
	}
}
