/*
 * Lists five symmetric cipher choices as an internal enum, numbered zero to four in declaration
 * order.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml.XPath;
using LorsaRix.Common;
using LorsaRix.Licensing;

namespace LorsaRix.Licensing
{
    enum EncryptionProvider
    {
        DES,
        RC2,
        Rijndael,
        TripleDES,
        RC4
    }

}
