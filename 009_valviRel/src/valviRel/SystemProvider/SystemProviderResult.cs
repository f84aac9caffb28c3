/*
 * Builds the results of system provider calls, each holding a success flag, a state type, a
 * message type, an error text and a value. The static factories fix these fields for each kind of
 * outcome. The generic type's map methods move a result to another value type and keep the failure
 * state and error when the call failed.
 */
using System;
using valviRel.Domain;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider;

public static class SystemProviderResult
{
    /// <summary>
    /// The value type is written in full because, inside this class, the name Unit means this
    /// property.
    /// </summary>
    public static SystemProviderResult<Unit> Unit { get; } = new(
        true, 
        SystemProviderStateType.Valid, 
        MessageType.Invalid, 
        null,
        Valvirel.Library.Extensions.Unit.Instance);

    // Valid statuses
    public static SystemProviderResult<T> Create<T>(T result) => new(true, SystemProviderStateType.Valid, MessageType.Invalid, null, result);
    
    // Invalid statuses
    public static SystemProviderResult<T> Error<T>(string error, MessageType messageType)=> new(false, SystemProviderStateType.Error, messageType, error, result: default);
    public static SystemProviderResult<T> Warning<T>(string error, MessageType messageType) => new(false, SystemProviderStateType.Warning, messageType, error, result: default);

    /// <summary>
    /// Unlike Error and Warning, the caller picks the state type here, and the message type
    /// defaults to None.
    /// </summary>
    public static SystemProviderResult<T> Fail<T>(SystemProviderStateType errorState, string error, MessageType messageType = MessageType.None) => new(false, errorState, messageType, error, result: default);

    public static SystemProviderResult<Unit> FailEmpty(SystemProviderStateType errorState, string error, MessageType messageType) => new(
        false,
        errorState, 
        messageType,
        error, 
        result: null);
}

public class SystemProviderResult<T> : WrappedResult<T>
{
    public SystemProviderResult(
        bool success, 
        SystemProviderStateType stateType,
        MessageType messageType,
        string error, 
        T result)
        : base(success, error, string.Empty, result)
    {
        StateType = stateType;
        MessageType = messageType;
    }

    public SystemProviderResult<Unit> ToUnitProvider() => MapProvider(_ => Unit.Instance);

    /// <summary>
    /// fnMap runs only on success, and Create rebuilds the result as Valid with message type
    /// Invalid whatever this state was; on failure the state, error and message type are copied
    /// with a default value.
    /// </summary>
    public SystemProviderResult<TOut> MapProvider<TOut>(Func<T, TOut> fnMap)
    {
        return Success 
            ? SystemProviderResult.Create(fnMap(Result)) 
            : MapProviderFail<TOut>();
    }

    /// <summary>
    /// Copies every flag, Success included, and puts in the given value even when this result
    /// failed.
    /// </summary>
    public SystemProviderResult<TOut> MapProvider<TOut>(TOut result)
    {
        return  new SystemProviderResult<TOut>(Success, StateType, MessageType, Error, result);
    }

    public SystemProviderResult<TOut> MapProviderFail<TOut>()
    {
        return SystemProviderResult.Fail<TOut>(StateType, Error, MessageType);
    }

    public SystemProviderStateType StateType { get; }
    public MessageType MessageType { get; }
}
