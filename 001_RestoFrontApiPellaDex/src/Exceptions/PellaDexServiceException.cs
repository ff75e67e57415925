/*
 * Wraps a service ErrorResponse as an exception. Its Errors text becomes the message, and the
 * whole response stays available in Error.
 */
using System;
using Resto.Front.Api.PellaDex.Services.Objects;

namespace Resto.Front.Api.PellaDex.Exceptions
{
    public class PellaDexServiceException : Exception
    {
        public PellaDexServiceException(ErrorResponse error) : base(error.Errors)
        {
            Error = error;
        }

        public ErrorResponse Error { get; private set; }
    }
}
