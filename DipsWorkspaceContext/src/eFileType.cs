/*
 * Kinds of project file the workspace distinguishes when handling files.
 */
namespace DipsWorkspaceContext;

public enum eFileType
{
    Dips9File,
    LegacyDipsFile,
    ShapeMetriXFile
}
