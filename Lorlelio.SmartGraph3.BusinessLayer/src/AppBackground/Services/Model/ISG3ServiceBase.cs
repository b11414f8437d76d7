using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model
{
	/// <summary>
	/// The service program as the engine sees it: its handle (device notifications) and a way to
	/// stop it.
	/// </summary>
	public interface ISG3ServiceBase
	{
		IntPtr SG3ServiceHandle { get; }
		void Stop();
	}
}
