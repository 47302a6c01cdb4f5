using System;

namespace GalvoRix {

    /// <summary>
    /// Thrown when the product's licence key is not valid
    /// </summary>
    public class LicenseException : Exception
    {
        /// <summary>
        /// The message is the only detail this exception carries.
        /// </summary>
        public LicenseException(string message) : base(message) {
        }
    }
}
