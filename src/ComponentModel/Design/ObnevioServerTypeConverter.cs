using System.ComponentModel;
using Obnevio.BatchProcessor.ComponentModel.LFSO92;

namespace Obnevio.BatchProcessor.ComponentModel.Design
{
    /// <summary>
    /// Offers the known repository servers as the values of a server name; other names may be typed.
    /// </summary>
    public class ObnevioServerTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Lfso92Connection.Servers);
        }
    }
}
