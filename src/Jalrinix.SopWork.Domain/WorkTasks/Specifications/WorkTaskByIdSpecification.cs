/*
 * Specification matching the WorkTask whose Id equals the Guid captured at construction, returned
 * as an expression so it can be used as a query filter.
 */
using System.Linq.Expressions;
using Volo.Abp.Specifications;

namespace Jalrinix.SopWork.WorkTasks.Specifications;

/// <summary>
/// 按Id查找工作任务
/// </summary>
public class WorkTaskByIdSpecification : Specification<WorkTask>
{
    private readonly Guid _id;

    public WorkTaskByIdSpecification(Guid id)
    {
        _id = id;
    }

    public override Expression<Func<WorkTask, bool>> ToExpression()
    {
        return x => x.Id == _id;
    }
}
