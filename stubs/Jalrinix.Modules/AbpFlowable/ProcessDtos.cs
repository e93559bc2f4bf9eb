// Stand-in for Jalrinix.AbpFlowable: process task and auditing query DTOs
namespace Jalrinix.AbpFlowable.Process.Dtos
{
    public class ProcessTaskDto
    {
        public string ProcessInstanceId { get; set; }
        public string Name { get; set; }
        public List<Guid> CandidateUserIds { get; set; } = [];
    }
}

namespace Jalrinix.AbpFlowable.ProcessInstances.Dtos
{
    public class GetAuditingProcessInstanceListDto
    {
        public string BusinessType { get; set; }
        public Guid UserId { get; set; }
    }
}
