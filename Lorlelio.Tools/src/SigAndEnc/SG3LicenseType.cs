/*
 * Numbers the license levels as a 16-bit value, with zero meaning an invalid license.
 */
namespace Lorlelio.Tools.SigAndEnc
{
	#region Using Directives
	using System.Security.Cryptography.X509Certificates;
	#endregion
#region SG3LicenseType
/// <summary>LicenseType</summary>
public enum SG3LicenseType : ushort
{
	InvalidLicense = 0x00,
	StandardLicense = 0x01,
	ProfessionalLicense = 0x02,
}
#endregion
}
