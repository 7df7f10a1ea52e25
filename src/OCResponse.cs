/*
 * Collects the form values posted to the server on upload. The constructor seeds the add-in's
 * major version. The uploader then adds the credentials, the used-field list and the template as
 * Base64 before handing the whole collection to WebClient.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.IO;
using System.Collections;
namespace OfficeConnectorClient
{
    public class OCResponse
    {
        public NameValueCollection responseValues;
        private OCAddin addin;

        public OCResponse(OCAddin addin)
        {
            this.addin = addin;
            responseValues = new NameValueCollection();
            this.responseValues.Add("OCVersion", this.addin.addinMajorVersion);
        }

        private void addValue(string key, string value)
        {
            this.responseValues.Add(key, value);
        }

        public void addUsername(string userName)
        {
            responseValues.Add("userName", userName);
        }

        public void addPassword(string rawPass)
        {
            string hashedPass = rawPass;
            // With no algorithm set, or with one outside MD5, SHA1, SHA256 and SHA512, the
            // password is sent exactly as entered; otherwise its UTF-8 bytes are hashed.
            if (this.addin.request.requestInfo.passHashAlgorithm != null)
            {
                ArrayList allowedhashes = new ArrayList() { "MD5", "SHA1", "SHA256", "SHA512" };
                if (allowedhashes.Contains(this.addin.request.requestInfo.passHashAlgorithm))
                {
                    UTF8Encoding encoder = new UTF8Encoding();
                    byte[] passBytes = encoder.GetBytes(hashedPass);

                    HashAlgorithm algorithm = (HashAlgorithm)CryptoConfig.CreateFromName(addin.request.requestInfo.passHashAlgorithm);
                    // The digest becomes lowercase hex without separators, so MD5 gives 32
                    // characters and SHA256 gives 64.
                    hashedPass = BitConverter.ToString(algorithm.ComputeHash(passBytes)).Replace("-", string.Empty).ToLower();
                }
            }
            this.responseValues.Add("passHash", hashedPass);
        }

        public void addUsedFields(List<string> fieldNames)
        {
            string fieldBlob = "<usedFields>";
            foreach (string fieldName in fieldNames)
            {
                // Each name gets its own line; for names a and b the blob is
                // <usedFields><field>a</field>\n<field>b</field>\n</usedFields>.
                fieldBlob += "<field>" + fieldName + "</field>\n";
            }
            fieldBlob += "</usedFields>";
            this.addValue("usedFields", fieldBlob);
        }

        public void addDocumentTemplate(string fileName)
        {
            var docXBytes = File.ReadAllBytes(fileName);
            // The whole file is read into memory and sent as one Base64 string value.
            this.responseValues.Add("templateDocBase64", Convert.ToBase64String(docXBytes));
        }

        public NameValueCollection getResponseAsNameValueCollection()
        {
            return this.responseValues;
        }
    }
}
