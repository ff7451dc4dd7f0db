/*
 * UTF-8 encoding that turns backslashes into forward slashes when producing bytes.
 */
using System.Text;

namespace ProgrammableAppSigner
{
    class LinuxCompatiblePathEncoder : UTF8Encoding
    {
        public override byte[] GetBytes(string s)
        {
            return base.GetBytes(s.Replace("\\", "/"));
        }
    }
}
