/*
 * Common base for model classes, inheriting change notification from NotificationObject.
 */
using Misarel.Utils;

namespace Misarel.Model.Classes
{
    public abstract class AbstractClass : NotificationObject
    {
        protected AbstractClass()
        {
        }
    }
}
