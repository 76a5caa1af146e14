/*
 * Thrown by Protect.CheckProtection when the key, IV, key name or allowance is still unset.
 */
using System;

namespace was.protect
{
    public class NotAllParametersSpecifiedException :Exception
    {
        public NotAllParametersSpecifiedException()
        {
        }
    }
}
