/*
 * Maps keys to converter types and resolves instances from an Autofac child lifetime scope.
 * Register is allowed only before the first Create and only for strict subclasses of TTo. Create
 * builds the child scope on first use and registers each distinct type once. ResetRegistrations
 * drops that scope, keeping the mappings, so registration is allowed again and the next Create
 * builds a new scope.
 */
using Autofac;

namespace Civil3DConnect.Converters;

public class ConverterFactory<TFrom, TTo> : IConverterFactory<TFrom, TTo> where TTo : class
{
    private readonly ILifetimeScope _parentScope;
    private ILifetimeScope _childScope;
    private readonly Dictionary<TFrom, Type> _registeredTypes = new();

    public ConverterFactory(ILifetimeScope scope) =>
        _parentScope = scope;

    public void ResetRegistrations() =>
        _childScope = null;

    public TTo Create(TFrom key)
    {
        //Build child scope and register types the first time a request is made.
        _childScope ??= _parentScope.BeginLifetimeScope(builder =>
        {
            foreach (Type t in _registeredTypes.Values.Distinct())
            {
                // One instance per scope, so two keys mapped to the same type resolve to the same
                // object.
                builder.RegisterType(t).InstancePerLifetimeScope();
            }
        });

        //Return an instance of the requested type (if one has been registered).
        return _registeredTypes.TryGetValue(key, out Type type) ?
            (TTo) _childScope.Resolve(type) :
            null;
    }

    public void Register(TFrom featureTypeId, Type converterType)
    {
        if (_childScope != null)
        {
            throw new Exception("Additional types cannot be registered after usage.");
        }

        // IsSubclassOf rejects TTo itself, not only unrelated types.
        if (!converterType.IsSubclassOf(typeof(TTo)))
        {
            throw new ArgumentException($"{converterType.Name} does not inherit from {nameof(TTo)} and cannot be registered.",
                nameof(converterType));
        }

        _registeredTypes[featureTypeId] = converterType;
    }
}
