using FluentValidation;
using MediatR;

namespace Valmedex.Corelib.Behaviors;

/// <summary>
/// Runs every registered FluentValidation validator for the request before its handler is called.
/// </summary>
public class ValidationBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
{
    private readonly IEnumerable<IValidator<TRequest>> _validators;

    public ValidationBehavior(IEnumerable<IValidator<TRequest>> validators)
    {
        _validators = validators;
    }
    
    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        // All validators run at the same time, each against a context of its own, since a context's
        // failure list is not safe to share. With no validators registered, the request goes
        // straight to the handler.
        var validationResults = await Task.WhenAll(_validators.Select(validator =>
            validator.ValidateAsync(new ValidationContext<TRequest>(request), cancellationToken)));

        // Only the first failure is kept, so the client sees one error message even if several
        // rules fail.
        var firstFailure = validationResults
            .Where(validationResult => !validationResult.IsValid)
            .SelectMany(validationResult => validationResult.Errors)
            .FirstOrDefault();

        if (firstFailure is not null)
        {
            throw new ValidationException(firstFailure.ErrorMessage);
        }

        return await next(cancellationToken);
    }
}
