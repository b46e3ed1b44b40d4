/*
 * Base for commands that supplies defaults: a command reports itself absolute and session-capable
 * unless a subclass overrides that, starts with Allowed false, and leaves Clone and Execute to the
 * subclass.
 */
using System; 
using Fennedor.Common.Context;

namespace Fennedor.Common.Command
{
    /// <summary>
    /// Adapter class for ICommand with predefined behaviors
    /// </summary>
    public abstract class FennedorCommandAdapter : ICommand, Factoryable
    {
        protected bool allowed;

        public FennedorCommandAdapter()
            : base()
        {
            this.allowed = false;
        }

        public ICommand Assign(ICommand command)
        {
            // Copies only the Allowed flag and returns this, so a subclass Clone can build a new
            // instance and carry the flag over in one expression.
            this.Allowed = command.Allowed;
            return this;
        }

        public abstract ICommand Clone();

        Factoryable Factoryable.Clone()
        {
            return this.Clone();
        }

        public virtual bool IsAbsolute()
        {
            return true;
        }

        public virtual bool IsSessionSupported()
        {
            return true;
        }

        public abstract void Execute(Object request, Object response);

        public bool Allowed
        {
            get
            {
                return this.allowed;
            }
            set
            {
                this.allowed = value;
            }
        }
    }

}
