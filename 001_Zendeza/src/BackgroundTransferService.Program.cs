/*
 * Entry point that hands one BackgroundTransferService instance to the service control manager to
 * run.
 */
using System.ServiceProcess;

static class Program
{
    static void Main()
    {
        var servicesToRun = new ServiceBase[]
                                {
                                    new BackgroundTransferService.BackgroundTransferService()
                                };
        ServiceBase.Run(servicesToRun);
    }
}
