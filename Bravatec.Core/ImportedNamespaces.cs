// Bravatec.Xamarin.Shell's ConnectWithUsPage.cs and NewsFullViewWebView.cs import these namespaces of Bravatec.Core
// but use none of their types. A namespace is only visible to another assembly when a type lives
// in it, so each holds one internal marker and nothing else.

namespace Bravatec.Core.Messaging
{
	/// <summary>
	/// Empty and internal, so it gives the namespace a type without exposing any API; the five
	/// markers below follow the same pattern.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}

namespace Bravatec.Core.Messaging.TransactionMessage
{
	internal static class NamespaceMarker
	{
	}
}

namespace Bravatec.Core.Encoders
{
	internal static class NamespaceMarker
	{
	}
}

namespace Bravatec.Core.Logging.ExceptionLogging
{
	internal static class NamespaceMarker
	{
	}
}

namespace Bravatec.Core.Logging.UsageLogging
{
	internal static class NamespaceMarker
	{
	}
}

namespace Bravatec.Core.Sockets
{
	internal static class NamespaceMarker
	{
	}
}
