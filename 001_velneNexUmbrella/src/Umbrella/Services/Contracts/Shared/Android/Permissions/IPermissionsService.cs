/*
 * Asynchronously requests a permission by identifier and returns whether it was obtained;
 * cancellable.
 */
using System;
using System.Threading.Tasks;

namespace Umbrella.Services.Contracts.Shared.Android.Permissions
{
	public interface IPermissionsService
	{
		Task<bool> TryGetPermission(System.Threading.CancellationToken ct, String permissionIdentifier);
	}
}
