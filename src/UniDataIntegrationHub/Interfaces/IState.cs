/*
 * A marker interface that declares no members.
 */
namespace UniDataIntegrationHub.Interfaces
{
    public interface IState
    {
    }
}
