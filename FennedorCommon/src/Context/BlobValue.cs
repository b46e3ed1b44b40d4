using System;

namespace Fennedor.Common.Context
{
    public class BlobValue
    {
        /// <summary>
        /// Wrapper marking a value as a blob; FennedorMap.SetBlob stores values in it.
        /// </summary>
        private Object value;

        public BlobValue(object value)
        {
            this.value = value;
        }

        public object Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }
    }
}
