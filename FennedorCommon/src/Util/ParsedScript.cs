using System;

namespace Fennedor.Common.Util
{
    /// <summary>
    /// Wraps a script object reached through a raw COM pointer so its functions can be called by
    /// name. After disposal every call throws InvalidOperationException.
    /// </summary>
    public sealed class ParsedScript : IDisposable
    {
        private object _dispatch;
        private readonly ScriptEngine _engine;

        internal ParsedScript(ScriptEngine engine, IntPtr dispatch)
        {
            this._engine = engine;
            // Turns the raw IUnknown pointer into a managed COM object, which Dispose releases.
            this._dispatch = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(dispatch);
        }

        /// <summary>
        /// Calls a method by name with the specified arguments.
        /// </summary>
        /// <param name="methodName">The name of the function to call.</param>
        /// <param name="arguments">The arguments to the function.</param>
        /// <returns>The return value of the function.</returns>
        /// <remarks>This method calls a method in the script by calling <c>IDispatch.Invoke</c></remarks>
        /// <exception cref="InvalidOperationException">The script has not been loaded</exception>
        /// <exception cref="ArgumentNullException"><paramref name="methodName"/> is <c>null</c></exception>
        /// <exception cref="MissingMemberException">There is no such method with the specified name</exception>
        public object CallMethod(string methodName, params object[] arguments)
        {
            // Dispose sets this to null, so a call after disposal ends here.
            if (this._dispatch == null)
            {
                throw new InvalidOperationException();
            }
            if (methodName == null)
            {
                throw new ArgumentNullException("methodName");
            }

            try
            {
                return this._dispatch.GetType().InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, this._dispatch, arguments);
            }
            catch
            {
                // When the engine's Site holds a LastException, that exception is thrown instead
                // of the one raised by InvokeMember.
                if (this._engine.Site.LastException != null)
                {
                    throw this._engine.Site.LastException;
                }

                throw;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (this._dispatch != null)
            {
                // Releasing and then clearing the field makes a second Dispose do nothing.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this._dispatch);
                this._dispatch = null;
            }
        }

        #endregion
    }
}
