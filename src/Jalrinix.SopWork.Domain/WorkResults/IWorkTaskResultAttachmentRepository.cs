/*
 * Repository contract for WorkTaskResultAttachment, adding no members beyond the generic ones.
 */
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.SopWork.WorkResults;

public interface IWorkTaskResultAttachmentRepository : IRepository<WorkTaskResultAttachment, Guid>
{
}
