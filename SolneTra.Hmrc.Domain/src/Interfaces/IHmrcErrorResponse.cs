/*
 * Lets HmrcApiException read a code, message and error list from either HMRC error body shape.
 */
using System.Collections.Generic;
using SolneTra.Hmrc.Domain.Models;

namespace SolneTra.Hmrc.Domain.Interfaces
{
    public interface IHmrcErrorResponse
    {
        string Code { get; }
        string Message { get; }
        IEnumerable<HmrcError> Errors { get; }
    }
}
