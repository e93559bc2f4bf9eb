// Stand-in for Jalrinix.AbpFlowable: client of the Flowable BPM server; started processes kept in memory per business id
using Jalrinix.AbpFlowable.Dtos;
using Jalrinix.AbpFlowable.Process.Dtos;
using Jalrinix.AbpFlowable.ProcessInstances.Dtos;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.AbpFlowable.ProcessInstances;

public interface IProcessInstanceAppService
{
    Task<FlowableResult<ProcessInstanceDto>> CreateProcessAsync(BusinessDTO input);

    Task<FlowableResult<List<ProcessTaskDto>>> GetProcessTaskList(string businessId);

    Task<List<Guid>> GetAuditingBusinessIdListAsync(GetAuditingProcessInstanceListDto input);
}

public class ProcessInstanceAppService : IProcessInstanceAppService, ISingletonDependency
{
    public const string CandidateUserIdsVariable = "flow_nextNodeCandidateUserIds";

    private readonly List<StartedProcess> _processes = [];

    public Task<FlowableResult<ProcessInstanceDto>> CreateProcessAsync(BusinessDTO input)
    {
        var businessKey = string.IsNullOrWhiteSpace(input.BusinessKey) ? input.Id : input.BusinessKey;
        if (string.IsNullOrWhiteSpace(businessKey))
        {
            return Task.FromResult(new FlowableResult<ProcessInstanceDto> { Code = 1, Message = "业务主键不能为空" });
        }

        var task = new ProcessTaskDto
        {
            ProcessInstanceId = Guid.NewGuid().ToString("N"),
            Name = input.Title,
            CandidateUserIds = (input.Variables?.GetValueOrDefault(CandidateUserIdsVariable) ?? "")
                .Split(['|', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(x => Guid.TryParse(x, out var id) ? id : (Guid?)null).OfType<Guid>().Distinct().ToList()
        };
        lock (_processes)
        {
            _processes.Add(new StartedProcess(businessKey, input.WorkFlowGroupName, input.WorkFlowDefinitionType, task));
        }

        return Task.FromResult(new FlowableResult<ProcessInstanceDto>
        {
            Message = "",
            Data = new ProcessInstanceDto { ProcessInstanceId = task.ProcessInstanceId, WorkFlowGroupName = input.WorkFlowGroupName }
        });
    }

    public Task<FlowableResult<List<ProcessTaskDto>>> GetProcessTaskList(string businessId)
    {
        lock (_processes)
        {
            var tasks = _processes.Where(x => x.BusinessKey == businessId).Select(x => Copy(x.Task)).ToList();
            return Task.FromResult(new FlowableResult<List<ProcessTaskDto>> { Message = "", Data = tasks });
        }
    }

    public Task<List<Guid>> GetAuditingBusinessIdListAsync(GetAuditingProcessInstanceListDto input)
    {
        lock (_processes)
        {
            var ids = _processes
                .GroupBy(x => x.BusinessKey)
                .Select(x => x.Last())
                .Where(x => string.IsNullOrWhiteSpace(input.BusinessType)
                    || x.WorkFlowGroupName == input.BusinessType
                    || x.WorkFlowDefinitionType.ToString() == input.BusinessType)
                .Where(x => x.Task.CandidateUserIds.Contains(input.UserId))
                .Select(x => Guid.TryParse(x.BusinessKey, out var id) ? id : (Guid?)null)
                .OfType<Guid>()
                .ToList();
            return Task.FromResult(ids);
        }
    }

    private record StartedProcess(string BusinessKey, string WorkFlowGroupName, WorkFlowDefinitionType WorkFlowDefinitionType, ProcessTaskDto Task);

    private static ProcessTaskDto Copy(ProcessTaskDto task) =>
        new() { ProcessInstanceId = task.ProcessInstanceId, Name = task.Name, CandidateUserIds = [.. task.CandidateUserIds] };
}
