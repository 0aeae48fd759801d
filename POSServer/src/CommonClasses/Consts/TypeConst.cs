/*
 * Names the program-wide values: application name, version and build, OS type and architecture,
 * and the folders the program works in.
 */
namespace CommonClasses.Consts
{
    /// <summary>
    /// Keys of ProgramSettings.Consts.
    /// </summary>
    public enum TypeConst
    {
        appName,
        appVersion,
        appBuild,
        pathApp,
        strStart,
        typeOS,
        architecture,
        pathConfig,
        pathLogs,
        pathLangs,
        pathBackup,
        pathUpdate,
        pathReports,
        pathDB
    }
}
