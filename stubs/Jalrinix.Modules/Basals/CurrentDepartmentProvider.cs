// Stand-in for Jalrinix.Basals: the current user's department, answered from the seed file
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Users;

namespace Jalrinix.Basals.Departments;

public interface ICurrentDepartmentProvider
{
    Task<DepartmentDto> GetCurrentUserDepartmentAsync();
}

public class DepartmentDto : EntityDto<Guid>
{
}

public class CurrentDepartmentProvider : ICurrentDepartmentProvider, ITransientDependency
{
    private readonly ICurrentUser _currentUser;
    private readonly JalrinixSeedStore _seed;

    public CurrentDepartmentProvider(ICurrentUser currentUser, JalrinixSeedStore seed)
    {
        _currentUser = currentUser;
        _seed = seed;
    }

    public Task<DepartmentDto> GetCurrentUserDepartmentAsync()
    {
        var user = _seed.Data.Users.FirstOrDefault(x => x.Id == _currentUser.Id) ?? throw new UserFriendlyException("当前用户未分配部门");
        return Task.FromResult(new DepartmentDto { Id = user.DepartmentId });
    }
}
