public class BlockChainDamager {}
