/*
 * Plain data classes: a list of control strings, a custom block with a status, renewal
 * certificates and an encryption private key, and a status code with text.
 */
using System.Collections.Generic;
namespace IPCCheckServer.Bizlogic
{
   public class RsDataEnity
   {
       public List<string> controls { get; set; }

       public Custom custom { get; set; }

       public Status status { get; set; }

      }


   public class Custom
   {
       public string status { get; set; }

       public string renewalSignatureCert { get; set; }

       public string renewalEncryptionCert { get; set; }

       public string renewalEncryptionPrivateKey { get; set; }
   }


   public class Status
   {
       public string code { get; set; }

       public string text { get; set; }


   }
}
