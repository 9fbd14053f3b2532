/*
 * Sends a learner-state input as JSON in one POST and reads the computed output from the response
 * body.
 */
using System.Net.Http.Json;
using APIServices.Interfaces;
using Marvin.Models.Dtos;

namespace APIServices.Implementations;

public class LearnerStateModelApi(HttpClient http) : ILearnerStateModelApi
{
    public Task<LearnerStateModelOutput> GetOutput(LearnerStateModelInput input) =>
        http.PostAsJsonAsync("learner-state", input).Json<LearnerStateModelOutput>();
}
