/*
 * Locates SSH helper and OpenSSL files, caches the SSH tool files, and copies single files between
 * folders.
 */
namespace dradaria.agent.framework.ssh
{
	public interface ISshUtil
	{
		void CacheSSHToolsFiles();
		string GetSSHSessionHandlerFolderPath();
		string GetSSHSessionHandlerPath();
		string GetOpenSSLBinFolder();
		string GetOpensslOverrideDllName();
		void CopyFile(string fromDir, string toDir, string fileName);
	}	
}
