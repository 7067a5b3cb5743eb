/*
 * Declares a class whose only member, Execute, has an empty body.
 */
namespace JalvaVik.Web.Components;

public class _Imports
{
    protected void Execute()
    {
    }
}
