/*
 * Stateless first stage that is shown while automatic registration runs in the Vision flow.
 */
using JetBrains.Annotations;

namespace valviRel.UI.Guide.Vision
{
	public class ActivationAutoRegisterViewModel : ViewModelBase
	{
		public ActivationAutoRegisterViewModel()
		{
		}
	}
}
