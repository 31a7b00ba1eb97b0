/*
 * Thin managed wrappers over four odbc32.dll functions for allocating and freeing handles, setting
 * an environment attribute and listing data sources. The native calls are private. Each public
 * wrapper turns the out parameters into return values: OdbcSqlAllocateHandleAnswer pairs the
 * handle with its status code, and the data-source wrapper returns the status plus two returned
 * lengths in a short array. Callers own each handle they allocate and release it through
 * OdbcSqlFreeHandle with the same handle type.
 */
namespace AdHocQ
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Pairs the status code with the handle that was produced. Check CallResult before using
    /// OutputHandle.
    /// </summary>
    public class OdbcSqlAllocateHandleAnswer
    {
        public OdbcSqlAllocateHandleAnswer(short result, IntPtr handle)
        {
            this.CallResult = result;
            this.OutputHandle = handle;
        }

        public short CallResult { get; private set; }

        public IntPtr OutputHandle { get; private set; }
    }

    /// <summary>
    /// Marked non-CLS-compliant because public members use the unsigned ushort type.
    /// </summary>
    [System.CLSCompliant(false)] 
    public static class OdbcNativeMethods
    {
        // https://msdn.microsoft.com/en-us/library/ms712628(v=vs.85).aspx
        public const short SqlSuccess = 0;
        /// <summary>
        /// Both SqlSuccess and SqlSuccessWithInfo mean the call succeeded. SqlNoData is what
        /// SQLDataSources returns once enumeration has passed the last source.
        /// </summary>
        public const short SqlSuccessWithInfo = 1;
        public const short SqlNoData = 100;
        public const short SqlError = -1;
        public const short SqlInvalidHandle = -2;

        // https://msdn.microsoft.com/en-us/library/ms710150(v=vs.85).aspx
        public const short SqlHandleEnvironment = 1;
        public const short SqlHandleDBConn = 2;
        public const short SqlHandleStmt = 3;
        public const short SqlHandleDescription = 4;

        // https://msdn.microsoft.com/en-us/library/ms711010(v=vs.85).aspx
        public const int SqlAttributeOdbcVersion = 200;
        /// <summary>
        /// Passed as the value for SqlAttributeOdbcVersion. ODBC requires this attribute to be set
        /// on an environment before connection handles are allocated from it.
        /// </summary>
        public const int SqlOVOdbc3 = 3;

        // https://msdn.microsoft.com/en-us/library/ms716252(v=vs.85).aspx
        public const short MaxServerNameLength = 32;

        // https://msdn.microsoft.com/en-us/library/ms710217(v=vs.85).aspx
        public const ushort SqlFetchNext = 1;
        /// <summary>
        /// SqlFetchFirst restarts enumeration at the first source of any kind, and SqlFetchNext
        /// continues from the previous call.
        /// </summary>
        public const ushort SqlFetchFirst = 2;

        // https://msdn.microsoft.com/en-us/library/ms711281(v=vs.85).aspx
        public const ushort SqlFetchFirstUser = 31;
        /// <summary>
        /// Start enumeration restricted to user data sources or to system data sources only;
        /// SqlFetchNext then continues within that set.
        /// </summary>
        public const ushort SqlFetchFirstSystem = 32;

        // https://msdn.microsoft.com/en-us/library/ms712455(v=vs.85).aspx
        [DllImport("odbc32.dll")]
        private static extern Int16 SQLAllocHandle(Int16 HandleType, IntPtr InputHandle, out IntPtr OutputHandle);

        // https://msdn.microsoft.com/en-us/library/ms710308(v=vs.85).aspx
        [DllImport("odbc32.dll")]
        private static extern Int16 SQLFreeHandle(Int16 HandleType, IntPtr Handle);

        // https://msdn.microsoft.com/en-us/library/ms713978(v=vs.85).aspx
        [DllImport("odbc32.dll")]
        private static extern Int16 SQLSetEnvAttr(IntPtr EnvHandle, Int32 Attribute, IntPtr ValuePtr, Int32 StringLength);

        // https://msdn.microsoft.com/en-us/library/ms714126(v=vs.85).aspx
        [DllImport("odbc32.dll", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        private static extern Int16 SQLDataSources(IntPtr EnvHandle, UInt16 Direction, StringBuilder ServerName, Int16 ServerNameBufferLenIn, out Int16 ServerNameBufferLenOut, StringBuilder Driver, Int16 DriverBufferLenIn, out Int16 DriverBufferLenOut);

        /// <summary>
        /// Pass SqlHandleEnvironment with IntPtr.Zero for a new environment, or a connection or
        /// statement handle type with its parent handle.
        /// </summary>
        public static OdbcSqlAllocateHandleAnswer OdbcSqlAllocateHandle(short handleType, IntPtr inputHandle)
        {
            IntPtr outputHandle;
            short result = SQLAllocHandle(handleType, inputHandle, out outputHandle);
            return new OdbcSqlAllocateHandleAnswer(result, outputHandle);
        }

        public static short OdbcSqlFreeHandle(short handleType, IntPtr handle)
        {
            return SQLFreeHandle(handleType, handle);
        }

        /// <summary>
        /// For an integer attribute such as the ODBC version, value carries the number itself cast
        /// to IntPtr rather than a pointer to it, e.g. new IntPtr(SqlOVOdbc3).
        /// </summary>
        public static short OdbcSqlSetEnvironmentAttribute(IntPtr environmentHandle, int attribute, IntPtr value, int stringLength)
        {
            return SQLSetEnvAttr(environmentHandle, attribute, value, stringLength);
        }

        /// <summary>
        /// Returns { status, server-name length, driver-description length }. The native call
        /// writes into both StringBuilders, so each needs a capacity of at least the buffer length
        /// passed with it.
        /// </summary>
        public static short[] OdbcSqlDataSources(IntPtr environmentHandle, UInt16 direction, StringBuilder serverName, Int16 serverNameBufferLenIn, StringBuilder driver, Int16 driverBufferLenIn)
        {
            Int16 serverNameBufferLenOut, driverBufferLenOut;
            Int16 result = SQLDataSources(environmentHandle, direction, serverName, serverNameBufferLenIn, out serverNameBufferLenOut, driver, driverBufferLenIn, out driverBufferLenOut);
            return new Int16[] { result, serverNameBufferLenOut, driverBufferLenOut };
        }
    }
}
