/*
 * Computes an MD5 digest of a byte array or stream and returns it as lowercase hex. A null or
 * empty array, or a null or unreadable stream, gives null instead of a hash.
 */
namespace MineTro.Utils.Security.Cryptography {
	using System.IO;
	using System.Text;
	using System.Security.Cryptography;

	public static class Md5 {
		public static string CreateHash(byte[] data)
		{
			if( data==null || data.Length==0 ) return null;
			using(MemoryStream ms=new MemoryStream(data)){
				return CreateHash(ms);
			}
		}
		public static string CreateHash(Stream data)
		{
			// The stream is hashed from its current position to the end, and it is left open for
			// the caller.
			if( data!=null && data.CanRead ){
				MD5 md5hash=MD5.Create();
				byte[] rzult=md5hash.ComputeHash(data);
				if(rzult!=null && rzult.Length>0){
					StringBuilder sb=new StringBuilder();
					foreach(byte b in rzult){
						// "x2" writes two lowercase hex digits per byte, so the 16-byte digest
						// becomes 32 characters.
						sb.Append(b.ToString("x2"));
					}
					return sb.ToString();
				}
			}
			return null;
		}
	}
}
