using System.Reflection;
using System.CodeDom.Compiler;

namespace Agilent.B1500.RemoteControl
{
	[Obfuscation(Feature = "renaming", Exclude = true)]
	[GeneratedCode("Agilent.Cdf.Api.ResXStatusEnumGenerator.CdfResourceStatusEnumGenerator", "4.4.16931.11704")]
	internal enum CustomMessageResources
	{
		ApplicationDefinitionNotFound = 1,
		ApplicationTestSetupRequired = 2,
		NlsExceptionMessage = 0,
		NoTestResultExist = 3,
		NotNumericParameter = 4,
		NotNumericExpression = 5,
		NotResourceExpression = 6,
		NoWorkspaceExist = 7,
		OtherTestRunning = 8,
		SmuZeroCancelRunning = 9,
		ParameterNotFound = 10,
		PresetNotFound = 11,
		PresetSetupNotFound = 12,
		SetupNotReady = 13,
		TextExportFails = 14,
		WorkspaceNotReady = 15,
		WorkspaceAlreadyOpen = 16,
		WorkspaceNotFound = 17,
		SmuZeroCancelNotSupported = 18,
		SmuNotFound = 19,
		RemoteControlError = 201,
		StaError = 101,
	}
}
