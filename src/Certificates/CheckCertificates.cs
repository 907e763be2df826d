/*
 * Declares a public class with no members.
 */
namespace IPCCheckServer.Certificates
{
    public class CheckCertificates
    {
    }
}
