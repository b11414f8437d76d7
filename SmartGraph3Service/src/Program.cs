using System.ServiceProcess;
namespace SmartGraph3Service
{
    static class Program
    {
        /// <summary>
        /// Run blocks until all listed services have stopped; then the process exits.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
				//the type name here is the name of this class
                new SG3Service() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
