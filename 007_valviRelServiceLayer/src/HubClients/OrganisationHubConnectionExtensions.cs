/*
 * Registers hub client handlers under a method name taken from an expression over
 * IPracticeHubDesktopClient, so the name follows that interface member. Each call's arguments are
 * forwarded into a DisposeSafeSubject through SafeOnNext. Each overload returns the disposable
 * from the connection's On call, which removes the registration when disposed.
 */
using valviRel.Desktop.Shared.Interfaces;
using Valvirel.Library.Extensions;
using System;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.HubClients
{
    public static class OrganisationHubConnectionExtensions 
    {
        public static IDisposable BindOnInterface(this IHubConnection connection, Expression<Func<IPracticeHubDesktopClient, Func<Task>>> fnBind, DisposeSafeSubject<Unit> handler)
        {
            return connection.On(_GetMethodName(fnBind), () => handler.SafeOnNext(Unit.Instance));
        }

        public static IDisposable BindOnInterface<T>(this IHubConnection connection, Expression<Func<IPracticeHubDesktopClient, Func<T,Task>>> fnBind, DisposeSafeSubject<T> handler)
        {
            return connection.On<T>(_GetMethodName(fnBind), x => handler.SafeOnNext(x));
        }

        /// <summary>
        /// Both arguments are packed into one tuple so a single subject carries the pair.
        /// </summary>
        public static IDisposable BindOnInterface<T1,T2>(this IHubConnection connection, Expression<Func<IPracticeHubDesktopClient, Func<T1,T2,Task>>> fnBind, DisposeSafeSubject<(T1, T2)> handler)
        {
            return connection.On<T1,T2>(_GetMethodName(fnBind), (a, b) => handler.SafeOnNext((a, b)));
        }

       /// <summary>
       /// The name comes from ExpressionHelper.GetMethodName, and the connection matches incoming
       /// calls against that string.
       /// </summary>
       static string _GetMethodName<T>(Expression<T> fnBind)
        {
            return ExpressionHelper.GetMethodName(fnBind);
        }
    }
}
