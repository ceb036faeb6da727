using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(resourceMan, null))
		{
			ResourceManager resourceManager = new ResourceManager(ResourceDecoder.DecodeString(940481936), typeof(ResourceStrings).Assembly);
			resourceMan = resourceManager;
		}
		return resourceMan;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo value)
	{
		resourceCulture = value;
	}

	internal static string GetCancelText()
	{
		return GetResourceManager().GetString(ResourceDecoder.DecodeString(940482044), resourceCulture);
	}

	internal static string GetNoText()
	{
		return GetResourceManager().GetString(ResourceDecoder.DecodeString(940481995), resourceCulture);
	}

	internal static string GetOkText()
	{
		return GetResourceManager().GetString(ResourceDecoder.DecodeString(940481986), resourceCulture);
	}

	internal static string GetAbortText()
	{
		return GetResourceManager().GetString(ResourceDecoder.DecodeString(940482013), resourceCulture);
	}

	internal static string GetYesText()
	{
		return GetResourceManager().GetString(ResourceDecoder.DecodeString(940481593), resourceCulture);
	}
}
