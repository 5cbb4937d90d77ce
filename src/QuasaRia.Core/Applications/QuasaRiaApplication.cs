namespace QuasaRia.Core.Applications
{
    /// <summary>
    /// The code of each QuasaRia application.
    /// </summary>
    public enum QuasaRiaApplication
    {
        Admin,
        Agent,
        Reader,
        AdvancedReader,
        ClientAdmin,
        ClientAccountExec,
        Designer,
        ExcelAddIn,
        BelbezoExcel,
        ReaderWebApp,
        Web,
        WindowsFormsReader,
        WindowsWorkbench,
        WindowsTaskRunner,
        Planner,
        FastQuery,
        ChangeManagement,
        QuasaRiaServer,
        QuasaRiaBackgroundWorker,
        WorkerService,
        GatewayService,
        Cloud,
        CloudModelDevTool,
        CloudServerApi1,
        CloudServerApi2,
        CloudServerWebFacingApi,
        Rambler,
        RamblerWeb,
        ProWriter,
        Excelerator
    }
}
