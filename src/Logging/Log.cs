/*
 * Wraps log4net: each Log holds an ILog looked up by name or by type and forwards every Debug,
 * Info, Warn, Error and Fatal call to it. The static constructor runs XmlConfigurator.Configure
 * once, before any Log is created or any static member is used, so log4net reads its settings from
 * the application configuration file. The static Is...Enabled flags are not tied to any instance;
 * they all ask one shared logger named "fake", so they follow the levels configured for that name
 * or inherited from the root. TimeMeasureOf times an action only when the static
 * WithTimeMeasureDef is set.
 */
using System;
using System.Diagnostics;
using log4net;
using log4net.Config;

namespace Evrano.Common.Logging
{
    public class Log
    {
        private readonly ILog logger;

        private static readonly ILog informationLogger = LogManager.GetLogger( "fake" );
        public static bool WithTimeMeasureDef { get; set; }

        private Log( string name )
        {
            logger = LogManager.GetLogger( name );
        }

        public static Log For( string name )
        {
            return new Log( name );
        }

        public static Log For( Type type )
        {
            // type.ToString() gives the namespace-qualified name, so loggers created per class
            // fall into log4net's namespace hierarchy and can be configured by namespace prefix.
            return new Log( type.ToString() );
        }

        public static Log For<T>()
        {
            return For( typeof( T ) );
        }

        static Log()
        {
            XmlConfigurator.Configure();
        }

        public static bool IsDebugEnabled
        {
            get
            {
                return informationLogger.IsDebugEnabled;
            }
        }

        public static bool IsInfoEnabled
        {
            get
            {
                return informationLogger.IsInfoEnabled;
            }
        }

        public static bool IsWarnEnabled
        {
            get
            {
                return informationLogger.IsWarnEnabled;
            }
        }

        public static bool IsErrorEnabled
        {
            get
            {
                return informationLogger.IsErrorEnabled;
            }
        }

        public static bool IsFatalEnabled
        {
            get
            {
                return informationLogger.IsFatalEnabled;
            }
        }

        public void Debug( string message )
        {
            Logger.Debug( message );
        }

        public void Debug( string message, Exception exception )
        {
            Logger.Debug( message, exception );
        }

        public void DebugFormat( string message, params object[] args )
        {
            Logger.DebugFormat( message, args );
        }

        public void Info( string message )
        {
            Logger.Info( message );
        }

        public void Info( string message, Exception exception )
        {
            Logger.Info( message, exception );
        }

        public void InfoFormat( string message, params object[] args )
        {
            Logger.InfoFormat( message, args );
        }

        public void Warn( string message )
        {
            Logger.Warn( message );
        }

        public void Warn( string message, Exception exception )
        {
            Logger.Warn( message, exception );
        }

        public void WarnFormat( string message, params object[] args )
        {
            Logger.WarnFormat( message, args );
        }

        public void Error( string message )
        {
            Logger.Error( message );
        }

        public void Error( Exception exception )
        {
            Logger.Error( exception );
        }

        public void TimeMeasureOf( string description, Action action )
        {
            // A null action does nothing and logs nothing.
            if( action == null ) return;

            // The elapsed time is logged at Info from a finally block, so it is written even when
            // the action throws, and the exception still propagates; a call taking 120 ms logs the
            // description, " method:", the method name and " 120 ms".
            if( WithTimeMeasureDef )
            {
                var sw = new Stopwatch();
                try
                {
                    sw.Start();
                    action();
                }
                finally
                {
                    sw.Stop();
                    Info( description + " method:" + action.Method.Name + " " + sw.ElapsedMilliseconds + " ms" );
                }
            }
            else
            {
                action();
            }
        }

        public void Error( string message, Exception exception )
        {
            Logger.Error( message, exception );
        }

        public void ErrorFormat( string message, params object[] args )
        {
            Logger.ErrorFormat( message, args );
        }

        public void Fatal( string message )
        {
            Logger.Fatal( message );
        }

        public void Fatal( string message, Exception exception )
        {
            Logger.Fatal( message, exception );
        }

        public void FatalFormat( string message, params object[] args )
        {
            Logger.FatalFormat( message, args );
        }

        /// <summary>
        /// ThreadContext properties belong to the current thread and apply to events logged
        /// afterwards on that thread by any logger.
        /// </summary>
        public static void AddContextProperty( string name, object value )
        {
            log4net.ThreadContext.Properties[ name ] = value;
        }

        private ILog Logger
        {
            get { return logger; }
        }
    }
}
