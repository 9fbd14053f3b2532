/*
 * Declares the one call that turns a learner-state input into an output.
 */
using Marvin.Models.Dtos;

namespace APIServices.Interfaces;

public interface ILearnerStateModelApi
{
    Task<LearnerStateModelOutput> GetOutput(LearnerStateModelInput input);
}
