/*
 * Chooses whether SshClient.Connect authenticates with a key or a password.
 */
namespace dradaria.agent.framework.ssh
{
    public enum SshConnectType
    {
        Password = 0,
        Key = 1
    }
}
