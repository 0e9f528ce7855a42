/*
 * Holds one property value of one file. It links a PropertyDescription and a FileInformation to
 * the raw value. StringValue formats the value through the description's conversion. Validate
 * checks that both linked records exist and are already stored.
 */
using Misarel.Entities.Base;
using Microsoft.WindowsAPICodePack.Shell;

namespace Misarel.Entities
{
    public class ShellProperty
    {
        public PropertyDescription PropertyDescription { get; set; }

        public FileInformation FileInformation { get; set; }

        public object Value { get; set; }

        public string StringValue
        {
            // PropertyDescription must be set before reading this; a null Value yields null.
            get { return PropertyDescription.ValueToString(Value); }
        }

        /// <summary>
        /// Both linked records must be set and already stored (not new); otherwise this throws
        /// MisarelException.
        /// </summary>
        public void Validate()
        {
            if (PropertyDescription == null || PropertyDescription.IsNew)
                throw new MisarelException("PropertyDescription not valid");

            if (FileInformation == null || FileInformation.IsNew)
                throw new MisarelException("FileInformation not valid");
        }
    }
}
