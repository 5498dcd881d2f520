namespace ExplorerLib
{
}
