/*
 * Enum naming four HTTP methods as call types, plus INFERRED.
 */
using System.Net.Http;

namespace Cyredor.Compute.Connect;

public enum CallType
{
    INFERRED,
    GET,
    POST,
    PATCH,
    DELETE
}
