// Stand-in for the policy engine's password type (outside this tree): the type only, for the literal "password".
namespace PolicyExecutor
{
    public class Password
    {
    }
}
