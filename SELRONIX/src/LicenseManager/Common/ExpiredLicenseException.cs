/*
 * License exception that carries an expiration date. Every public constructor takes that date
 * first, lets the base set message and inner exception, and then stores the date in
 * ExprirationDate.
 */
using System;
using System.Runtime.Serialization;

namespace SELRONIX.LicenseManager.Common
{
    [Serializable]
    public class ExpiredLicenseException : InvalidLicenseException
    {
        public ExpiredLicenseException(DateTime dt)
        {
            ExprirationDate = dt;
        }

        public ExpiredLicenseException(DateTime dt, string message)
            : base(message)
        {
            ExprirationDate = dt;
        }

        public ExpiredLicenseException(DateTime dt, string message, Exception innerException)
            : base(message, innerException)
        {
            ExprirationDate = dt;
        }

        protected ExpiredLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The private setter fixes the date at construction.
        /// </summary>
        public DateTime ExprirationDate { get; private set; }
    }
}
