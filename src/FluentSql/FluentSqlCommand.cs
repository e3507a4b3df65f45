/*
 * Builds and runs one SqlCommand through chained calls. Connection, command text, parameters and
 * options are set first. Then an Exec or FillDataSet call opens the connection if needed, logs the
 * command, adds a return-value parameter on request and runs the command through DoExec. DoExec
 * disposes the SqlCommand afterwards, and also the connection unless WithConnection(connection,
 * true) was used. Failures are stored in Error, logged, passed to the OnFail callback and set
 * Status to Failed; they are rethrown only after Unsafe(). Results come back as return values,
 * through reader callbacks, or afterwards through Returns, Result<T> and GetParamValue.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Evrano.Common.Configuration;
using Evrano.Common.Data;
using Evrano.Common.Dev;
using Evrano.Common.Logging;

namespace Evrano.Common.FluentSql
{
    public class FluentSqlCommand
    {
        #region // constants

        private const string defaultLoggerName = "fluentSqlUtilLogger";
        private const string defaultDataSetName = "sqlUtilDataSet";

        #endregion

        #region // fields

        private readonly SqlParameterCollection parameters;
        private readonly SqlCommand command;
        /// <summary>
        /// The ExecReader overloads set these reader callbacks and nothing clears them; for each
        /// row, ExecCommandByType calls only the first one that is set, checking dataReaderAction,
        /// then stopableDataReaderAction, then dataReaderMultyAction.
        /// </summary>
        private Action<SqlDataReader> dataReaderAction;
        private Action<SqlDataReader, int> dataReaderMultyAction;
        private Exception error;
        private bool includeReturnValue;
        private bool leaveConnectionOpened;
        private bool logInfoMessages = true;
        private bool logParams;
        private Log logger;
        private Action<FluentSqlCommand> onFailAction;
        private SqlParameter returns;
        private Func<SqlDataReader, bool> stopableDataReaderAction;
        /// <summary>
        /// When set, an exception from a run is rethrown after HandleException; otherwise it is
        /// kept only in Error and Status.
        /// </summary>
        private bool @unsafe;
        /// <summary>
        /// Copies the static WithTimeMeasureDef value at construction; WithTimeMeasure can turn
        /// measuring on but nothing here turns it off.
        /// </summary>
        private bool withMeasure = WithTimeMeasureDef;

        #endregion // fields

        public FluentSqlCommand()
        {
            command = new SqlCommand();
            parameters = command.Parameters;
            Status = ExecStatus.NotExecuted;
        }

        public ExecStatus Status
        {
            get;
            private set;
        }

        public SqlParameter Returns
        {
            get
            {
                // returns is created only by AddReturnParameter during a run, so reading this
                // before execution or without WithReturnValue throws.
                if( returns == null || !includeReturnValue )
                    throw new InvalidOperationException( "Can not get return value when used .NoReturnValue()" );
                return returns;
            }
        }

        public Exception Error
        {
            get { return error; }
        }

        public static bool WithTimeMeasureDef { get; set; }

        public T Result<T>()
        {
            if( returns == null || !includeReturnValue )
                throw new InvalidOperationException( "Can not get return value when used .NoReturnValue()" );
            object value = returns.Value;
            // SQL NULL becomes null before the cast, so Result<int?>() gives null while
            // Result<int>() throws NullReferenceException on a NULL return.
            return ( T )( value == DBNull.Value ? null : value );
        }

        #region // commands 

        public FluentSqlCommand WithConnection( SqlConnection connection )
        {
            command.Connection = connection;
            return this;
        }

        public FluentSqlCommand WithDefaultConnection()
        {
            // Goes through the string overload, so a new SqlConnection is created and disposed by
            // this command after the run.
            WithConnection( AppConfigBase.Instance.ConnectionString );
            return this;
        }

        public FluentSqlCommand WithConnection( SqlConnection connection, bool leaveOpened )
        {
            command.Connection = connection;
            // Passing true keeps DoExec from disposing the connection, so the caller stays
            // responsible for closing it.
            leaveConnectionOpened = leaveOpened;
            return this;
        }

        public FluentSqlCommand WithConnection( Func<SqlConnection> getConnection )
        {
            // The factory is called at once, not at execution time.
            command.Connection = getConnection();
            return this;
        }

        public FluentSqlCommand WithConnection( string connectionString )
        {
            command.Connection = new SqlConnection( connectionString );
            return this;
        }

        public FluentSqlCommand Proc( string procName )
        {
            command.CommandText = procName;
            command.CommandType = CommandType.StoredProcedure;
            return this;
        }

        public FluentSqlCommand NoLogInfoMessages()
        {
            logInfoMessages = false;
            return this;
        }

        public FluentSqlCommand Query( string queryText )
        {
            command.CommandText = queryText;
            command.CommandType = CommandType.Text;
            return this;
        }

        public FluentSqlCommand WithReturnValue()
        {
            includeReturnValue = true;
            return this;
        }

        public FluentSqlCommand Unsafe()
        {
            @unsafe = true;
            return this;
        }

        public FluentSqlCommand WithTimeMeasure()
        {
            withMeasure = true;
            return this;
        }

        public FluentSqlCommand WithTimeout( int commandTimeout )
        {
            AssertUtils.Check( commandTimeout >= 0, "Command timeout should be >= 0", "commandTimeout" );
            // Zero is accepted and means no time limit for a SqlCommand.
            command.CommandTimeout = commandTimeout;
            return this;
        }

        public FluentSqlCommand AddOutParam( string name, SqlDbType dbType )
        {
            int size;
            // Default sizes are the largest non-MAX lengths: 8000 bytes for VarChar and VarBinary,
            // 4000 characters for NVarChar; any other type gets 0.
            switch( dbType )
            {
                case SqlDbType.VarChar:
                case SqlDbType.VarBinary:
                    size = 8000;
                    break;
                case SqlDbType.NVarChar:
                    size = 4000;
                    break;
                default:
                    size = 0;
                    break;
            }
            return AddOutParam( name, dbType, size );
        }

        public FluentSqlCommand AddOutParam( string name, SqlDbType dbType, int size )
        {
            parameters.Add( new SqlParameter( name, dbType ) { Direction = ParameterDirection.Output, Size = size } );
            return this;
        }

        public FluentSqlCommand AddOutParam( string name, SqlDbType dbType, int size, out SqlParameter outParam )
        {
            outParam = parameters.Add( new SqlParameter( name, dbType ) { Direction = ParameterDirection.Output, Size = size } );
            return this;
        }

        public FluentSqlCommand AddParam<T>( string name, T value )
        {
            // EnsureValue turns null into DBNull.Value, because a parameter whose Value is null is
            // treated as having no value at all.
            parameters.AddWithValue( name, EnsureValue( value ) );
            return this;
        }

        public FluentSqlCommand AddParam<T>( string name, T value, SqlDbType dbType )
        {
            parameters.Add( new SqlParameter( name, dbType ) { Value = EnsureValue( value ) } );
            return this;
        }

        public FluentSqlCommand AddParam<T>( string name, T value, SqlDbType dbType, int size )
        {
            parameters.Add( new SqlParameter( name, dbType, size ) { Value = EnsureValue( value ) } );
            return this;
        }

        public FluentSqlCommand AddParam( string name, object value )
        {
            value = EnsureValue( value );
            parameters.AddWithValue( name, value );
            return this;
        }

        public FluentSqlCommand AddParam( string name, object value, out SqlParameter parameter )
        {
            value = EnsureValue( value );
            parameter = parameters.AddWithValue( name, value );
            return this;
        }

        public FluentSqlCommand AddInOutParam<T>( string name, T value )
        {
            var parameter = new SqlParameter( name, EnsureValue( value ) ) { Direction = ParameterDirection.InputOutput };
            parameters.Add( parameter );
            return this;
        }

        public FluentSqlCommand ClearParams()
        {
            parameters.Clear();
            return this;
        }

        private static object EnsureValue<T>( T value )
        {
            // For a non-nullable value type T the null test is always false, so 0 stays 0; only
            // null references and empty nullables become DBNull.Value.
            return value == null ? DBNull.Value : ( object )value;
        }

        public int ExecNonQuery()
        {
            var result = new ExecResult();
            Exec( ExecType.NonQuery, result );
            return result.NonQueryResult;
        }

        public object ExecScalar()
        {
            var result = new ExecResult();
            Exec( ExecType.Scalar, result );
            return result.ScalarResult;
        }

        public void ExecReader( Action<SqlDataReader, int> action )
        {
            // The callback receives each row together with the number of the result set it belongs
            // to.
            dataReaderMultyAction = action;
            Exec( ExecType.Reader );
        }

        public void ExecReader( Action<SqlDataReader> action )
        {
            dataReaderAction = action;
            Exec( ExecType.Reader );
        }

        public IDataReader ExecReader()
        {
            // Unlike the other Exec methods this skips DoExec: there is no time measure, no
            // capture of errors and no disposal, so the caller owns the returned reader and the
            // connection.
            InitCommand();
            Logger.Info( "Execute SQL command " + command.CommandText );

            LogParams();
            AddReturnParameter();

            return command.ExecuteReader();
        }

        public void ExecReader<T>( Action<T> action ) where T : DataReaderRow, new()
        {
            // Reads only the first result set, and one instance of T stands for every row.
            Exec( action );
        }

        public void ExecReader( Func<SqlDataReader, bool> action )
        {
            stopableDataReaderAction = action;
            Exec( ExecType.Reader );
        }

        public DataSet FillDataSet( DataSet dataSet )
        {
            // The given DataSet is filled in place and returned even after a failed run, so check
            // Status unless Unsafe was used.
            Exec( ExecType.DataSet, new ExecResult { FillDataSetResult = dataSet } );
            return dataSet;
        }

        public DataSet FillDataSet( string dataSetName )
        {
            return FillDataSet( new DataSet( dataSetName ) );
        }

        public DataSet FillDataSet()
        {
            return FillDataSet( new DataSet( defaultDataSetName ) );
        }

        #endregion

        public FluentSqlCommand WithLogger( string loggerName )
        {
            logger = Log.For( loggerName );
            return this;
        }

        public FluentSqlCommand WithLogger( Log theLogger )
        {
            logger = theLogger;
            return this;
        }

        public FluentSqlCommand WithLoggingParams()
        {
            logParams = true;
            return this;
        }

        public object GetParamValue( string name )
        {
            if( !parameters.Contains( name ) )
                throw new InvalidOperationException( "No parameter with name [" + name + "] found" );
            return parameters[ name ].Value;
        }

        public FluentSqlCommand OnFail( Action<FluentSqlCommand> failAction )
        {
            onFailAction = failAction;
            return this;
        }

        #region // private

        public SqlCommand Command
        {
            get { return command; }
        }

        private void Exec( ExecType execType )
        {
            Exec( execType, new ExecResult() );
        }

        public Log Logger
        {
            // Created on first use under the default name if neither WithLogger overload was
            // called.
            get { return logger ?? ( logger = Log.For( defaultLoggerName ) ); }
        }

        private void Exec( ExecType execType, ExecResult result )
        {
            result = result ?? new ExecResult();
            DoExec<DataReaderRow>( result, execType, null, ExecCommandByType, null );
        }

        private void Exec<T>( Action<T> doAction ) where T : DataReaderRow, new()
        {
            // No ExecResult is needed because rows go to the action; the ReaderEx path reaches
            // DoActionForAllRows instead of ExecCommandByType.
            DoExec<T>( null, ExecType.ReaderEx, doAction, null, DoActionForAllRows<T> );
        }

        private void DoExec<T>(ExecResult result, ExecType execType, Action<T> action, ExecCommandByTypeDelegate execCommandByType, FireActionForRowDelegate<T> fireActionForRow)
        {
            // Chosen before the try so the finally block knows which connection it owns; a
            // connection marked to stay open is never disposed here.
            SqlConnection connectionToClose = leaveConnectionOpened ? null : command.Connection;
            try
            {
                InitCommand();
                // The command is disposed when this block ends, whether the run succeeds or
                // throws.
                using( command )
                {
                    Logger.Info( "Execute SQL command " + command.CommandText );

                    LogParams();
                    // The return parameter is added only here, just before execution, so Returns
                    // and Result<T> have nothing to read until a run reaches this point.
                    AddReturnParameter();
                    // Measuring is requested by passing the logger; with measuring off, null is
                    // passed instead.
                    using( new TimeMeasure( withMeasure ? Logger : null, "SQL Measure time of " + command.CommandText ) )
                    {
                        // The Exec overloads always pass exactly one of the two delegates:
                        // ExecCommandByType for NonQuery, Scalar, Reader and DataSet, and
                        // DoActionForAllRows for ReaderEx.
                        if( execCommandByType != null )
                            execCommandByType( result, execType );
                        else if( fireActionForRow != null )
                            fireActionForRow( action );
                        else
                            AssertUtils.NotNull( execCommandByType, "execCommandByType, fireActionForRow" );
                    }
                    // Reached only when execution did not throw; a failure leaves Status as set by
                    // HandleException.
                    Status = ExecStatus.Success;
                }
            }
            catch( Exception ex )
            {
                HandleException( ex );
                if( @unsafe )
                    throw;
            }
            finally
            {
                if( connectionToClose != null )
                    connectionToClose.Dispose();
            }
        }

        private delegate void ExecCommandByTypeDelegate(ExecResult result, ExecType execType);

        private void ExecCommandByType(ExecResult result, ExecType execType)
        {
            switch( execType )
            {
                case ExecType.NonQuery:
                    result.NonQueryResult = command.ExecuteNonQuery();
                    break;
                case ExecType.Scalar:
                    result.ScalarResult = command.ExecuteScalar();
                    break;
                case ExecType.Reader:
                    // Every result set is walked, and resultNo counts sets from 0, so with two
                    // SELECT statements dataReaderMultyAction sees 0 for the rows of the first and
                    // 1 for the rows of the second. A stop callback that returns false ends only
                    // the current set; the outer loop still moves to the next one.
                    using( var dr = command.ExecuteReader() )
                    {
                        int resultNo = 0;
                        while( true )
                        {
                            while( dr.Read() )
                            {
                                if( dataReaderAction != null )
                                    dataReaderAction( dr );
                                else if( stopableDataReaderAction != null )
                                {
                                    if( !stopableDataReaderAction( dr ) )
                                        break;
                                }
                                else if( dataReaderMultyAction != null )
                                    dataReaderMultyAction( dr, resultNo );
                            }
                            resultNo++;
                            if( !dr.NextResult() )
                                break;
                        }
                    }
                    break;
                case ExecType.DataSet:
                    // The adapter adds one table to the DataSet for each result set.
                    using( var da = new SqlDataAdapter( command ) )
                        da.Fill( result.FillDataSetResult );
                    break;
            }
        }

        private delegate void FireActionForRowDelegate<T>(Action<T> doAction);

        private void DoActionForAllRows<T>(Action<T> doAction) where T : DataReaderRow, new()
        {
            using( SqlDataReader dr = command.ExecuteReader() )
            {
                // One row object is created and reused, so each doAction call sees the same
                // instance moved to the next record; a reference kept after the call later shows
                // other values.
                T row = DataReaderRow.New<T>( dr );
                while( dr.Read() )
                    doAction( row );
            }
        }

        private void HandleException( Exception ex )
        {
            // Error and Status are set before onFailAction runs, so the callback can read both.
            error = ex;
            Logger.Error( "Failed to execute command " + command.CommandText, ex );
            Status = ExecStatus.Failed;
            if( onFailAction != null )
                onFailAction( this );
        }

        private void AddReturnParameter()
        {
            if( !includeReturnValue )
                return;

            // A ReturnValue parameter of type Int receives the integer returned by a stored
            // procedure.
            returns = new SqlParameter( "__returnValue", SqlDbType.Int ) { Direction = ParameterDirection.ReturnValue };
            parameters.Add( returns );
        }

        private void LogParams()
        {
            if( logParams )
            {
                var sb = new StringBuilder( "Parameters:\n" );
                foreach( SqlParameter param in parameters )
                    sb.Append( "\t" ).Append( param.ParameterName ).Append( ": " ).Append( param.Value ).Append( "\n" );
                Logger.Debug( sb.ToString() );
            }
        }

        private void InitCommand()
        {
            // The InfoMessage handler is attached only when this code opens the connection; a
            // connection passed in already open gets no handler.
            if( command.Connection.State != ConnectionState.Open )
            {
                if( logInfoMessages )
                    command.Connection.InfoMessage += CommandInfoMessage;
                command.Connection.Open();
            }
        }

        private void CommandInfoMessage( object sender, SqlInfoMessageEventArgs e )
        {
            Logger.Info( "SQL-MSG:: " + e.Message );
        }

        /// <summary>
        /// ReaderEx marks the typed-row path that DoExec sends to DoActionForAllRows; the other
        /// values go through ExecCommandByType.
        /// </summary>
        private enum ExecType
        {
            NonQuery,
                Reader,
                Scalar,
                DataSet,
                ReaderEx
        }

        /// <summary>
        /// Carries the output of one NonQuery, Scalar or DataSet run back from ExecCommandByType to
        /// the public Exec method.
        /// </summary>
        private class ExecResult
        {
            public object ScalarResult
            {
                get;
                set;
            }

            public DataSet FillDataSetResult
            {
                get;
                set;
            }

            public int NonQueryResult
            {
                get;
                set;
            }
        }

        #endregion // private
    }
}
