/*
 * Plain agreement records. Each AgreementDto has a type, a version and an active flag, and holds
 * its texts as a list of AgreementTextDto, each tagged with a language and an author.
 */
namespace Marvin.Models.Dtos;

public class AgreementDto
{
    public int AgreementId { get; set; }
    public string Type { get; set; }
    public int Version { get; set; }
    public bool Active { get; set; }
    public List<AgreementTextDto> Agreement_Texts { get; set; }
    public DateTime Created { get; set; }
    public DateTime LastModifed { get; set; }
}

public class AgreementTextDto
{
    public int AgreementTextId { get; set; }
    public string Agreement_Text { get; set; }
    public string Language { get; set; }
    public string Author { get; set; }
    public DateTime Created { get; set; }
    public DateTime LastModifed { get; set; }
}
