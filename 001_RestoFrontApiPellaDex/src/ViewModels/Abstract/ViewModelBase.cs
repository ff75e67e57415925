/*
 * Abstract base for the plugin's view models; it adds no members to ModelBase.
 */
namespace Resto.Front.Api.PellaDex.ViewModels.Abstract
{
    public abstract class ViewModelBase: ModelBase
    {
        protected ViewModelBase()
        {
        }
    }
}
