/*
 * Sets up log4net for one named log. It creates a new repository "Rep_" plus the name, whose root
 * logger at the given level writes through a UTF-8 file appender into LogFiles/IPCLog/. The
 * appender rolls by date, one file per day named by the yyyyMMdd.log pattern, and flushes on every
 * write.
 */
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System.Text;

namespace IPCCheckServer.Bizlogic
{
    public class LogConfig
    {
        /// <summary>
        /// 初始化设置Log4Net配置信息
        /// </summary>
        /// <param name="level"></param>
        /// <param name="appenderName"></param>
        public static void InitLog4netCfg(log4net.Core.Level level,string appenderName)
        {
            Hierarchy hierarchy = (Hierarchy)log4net.LogManager.CreateRepository("Rep_" + appenderName);

            RollingFileAppender roller = new RollingFileAppender();
            roller.Name = "App_File_" + appenderName;
            roller.AppendToFile = true;
            roller.File = "LogFiles/IPCLog/";
            roller.ImmediateFlush = true;
            roller.MaxSizeRollBackups = 90;
            roller.StaticLogFileName = false;
            roller.DatePattern = "yyyyMMdd'.log'";
            roller.RollingStyle = RollingFileAppender.RollingMode.Date;
            PatternLayout patternLayout = new PatternLayout();
            patternLayout.ConversionPattern = "%d %-5p - %m%n";
            patternLayout.ActivateOptions();
            roller.Layout = patternLayout;
            roller.Encoding = System.Text.Encoding.UTF8;
            roller.ActivateOptions();
            hierarchy.Root.Level = level;
            hierarchy.Root.AddAppender(roller);
            hierarchy.Configured = true;
            // Also attaches the same appender to the default repository, so loggers obtained
            // without naming this repository write to these files too.
            BasicConfigurator.Configure(roller);
           
        }
    }
}
