// Stand-in for the Blazored.FluentValidation package (not served here): validates the form's model
// with the FluentValidation validator that the app registers for the model's type.
using FluentValidation;
using FluentValidation.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation
{
    public class FluentValidationValidator : ComponentBase
    {
        [Inject] private IServiceProvider ServiceProvider { get; set; }

        [CascadingParameter] private EditContext CurrentEditContext { get; set; }

        private ValidationMessageStore _messages;

        protected override void OnInitialized()
        {
            _messages = new ValidationMessageStore(CurrentEditContext);
            CurrentEditContext.OnValidationRequested += (_, _) => Validate();
            CurrentEditContext.OnFieldChanged += (_, _) => Validate();
        }

        /// <summary>Validates the whole model, shows its messages and tells whether it is valid. A model with no validator is valid.</summary>
        public bool Validate(Action<ValidationStrategy<object>> options = null)
        {
            if (CurrentEditContext == null)
            {
                return false;
            }
            var model = CurrentEditContext.Model;
            if (ServiceProvider.GetService(typeof(IValidator<>).MakeGenericType(model.GetType())) is not IValidator validator)
            {
                return true;
            }
            var context = options == null ? new ValidationContext<object>(model) : ValidationContext<object>.CreateWithOptions(model, options);
            var result = validator.Validate(context);

            _messages.Clear();
            foreach (var error in result.Errors)
            {
                _messages.Add(CurrentEditContext.Field(error.PropertyName), error.ErrorMessage);
            }
            CurrentEditContext.NotifyValidationStateChanged();
            return result.IsValid;
        }
    }
}
