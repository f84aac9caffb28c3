/*
 * Declares observables for user inactivity as Unit signals and for active status as bools.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Interfaces
{
  public interface IUserActivityService
  {
    IObservable<Unit> GetObservableUserInactive();
    IObservable<bool> GetObservableUserIsActiveStatus(bool withInitialValue);
  }
}
