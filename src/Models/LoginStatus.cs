/*
 * Byte-backed login outcome numbered from 1. Its numbers differ from the same-named
 * ApiResultStatusCode members, for example UnverifiedAccount is 2 here and 10 there.
 */
namespace Valmedex.Corelib.Models;

public enum LoginStatus : byte
{
    Success = 1,
    UnverifiedAccount = 2,
    WrongUserNameOrPassword = 3,
    InvalidInputParams = 4
}
