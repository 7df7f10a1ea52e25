// Stand-in for the OfficeConnector server's upload address: receives the form that the add-in
// posts, checks the user name and password hash, stores the template and answers "ok" or "error:<reason>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UploadServer
{
    public class UploadServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder, userName, passHash;
        private int received;

        /// <param name="hashAlgorithm">hashes the password as the add-in does; none: the plain password</param>
        public UploadServer(string prefix, string folder, string userName = null, string password = null, string hashAlgorithm = null)
        {
            listener.Prefixes.Add(prefix);
            this.folder = folder;
            this.userName = userName;
            passHash = hashAlgorithm == null || password == null ? password
                : BitConverter.ToString(HashAlgorithm.Create(hashAlgorithm).ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", "").ToLower();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: UploadServer.exe http://localhost:80/upload/ <folder> [<userName> <password> [<hashAlgorithm>]]");
                return;
            }
            new UploadServer(args[0], args[1], args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : null, args.Length > 4 ? args[4] : null).Start();
            Console.WriteLine("Listening on " + args[0] + ", storing into " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            Directory.CreateDirectory(folder);
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(receive(body));
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>Checks and stores a posted form (application/x-www-form-urlencoded); returns the answer.</summary>
        private string receive(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0) form[decode(pair.Substring(0, equals))] = decode(pair.Substring(equals + 1));
            }
            foreach (var field in form)
            {
                Console.WriteLine("received " + field.Key + ": " + (field.Key == "templateDocBase64" ? field.Value.Length + " characters" : field.Value));
            }
            string answer;
            string template;
            if (userName != null && (value(form, "userName") != userName || value(form, "passHash") != passHash))
            {
                answer = "error:wrong user name or password";
            }
            else if ((template = value(form, "templateDocBase64")) == null)
            {
                answer = "error:no template";
            }
            else
            {
                string file = Path.Combine(folder, "template_" + Interlocked.Increment(ref received) + ".docx");
                File.WriteAllBytes(file, Convert.FromBase64String(template));
                File.WriteAllText(Path.ChangeExtension(file, ".usedFields.xml"), value(form, "usedFields") ?? "");
                Console.WriteLine("stored " + file);
                answer = "ok";
            }
            Console.WriteLine("answered " + answer);
            return answer;
        }

        private static string decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private static string value(Dictionary<string, string> form, string key)
        {
            string found;
            return form.TryGetValue(key, out found) ? found : null;
        }
    }
}
