/*
 * Holds a received UCP reply for parsing only. It cannot be rendered, since RenderData throws and
 * no operation type is given.
 */
using Fennedor.Common.Context;
using Fennedor.Message.UCP;
using System;
using System.IO;

namespace Fennedor.Message.UCP
{
    public class FennedorUCPReplyMessage : FennedorUCPMessage
    {
        public FennedorUCPReplyMessage() : base()
        {
        }

        public override void RenderData(TextWriter w)
        {
            throw new Exception("Unsupported Operation");
        }

        public override String GetOType()
        {
            return null;
        }
    }
}
