/*
 * Checks a domain, user name and password as one credential.
 */
namespace dradaria.agent.framework.util
{
	public interface IImpersonatorUtil
	{
		bool CheckIfUserIsValid(string m_domain, string m_userName, string m_Password);
	}
}
